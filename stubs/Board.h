/* Part of the stand-ins for the board's libraries HWM.dll, MFCCPU.dll and PowerControl.dll: reads
   the board's state, Board.ini in the working folder (NAME=value lines), which the stand-in
   GTuner.exe writes. Default is the value where the line is absent. */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>

static int Is_Line_Of(const char *Line, const char *Name)
{
    size_t Len = strlen(Name);
    return strncmp(Line, Name, Len) == 0 && Line[Len] == '=';
}

static int Board_Get(const char *Name, int Default)
{
    char Line[256];
    int Value = Default;
    FILE *State = fopen("Board.ini", "r");
    if (State == NULL) return Default;
    while (fgets(Line, sizeof Line, State) != NULL)
        if (Is_Line_Of(Line, Name)) Value = atoi(Line + strlen(Name) + 1);
    fclose(State);
    return Value;
}
