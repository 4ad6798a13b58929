/* Stand-in for the board's power library PowerControl.dll, built as libPowerControl.so. It neither
   resets nor shuts down this machine: it counts the request in the board's state, Board.ini
   (Reset=n, Shutdown=n), and prints it to standard error. */
#include "Board.h"

static void Board_Set(const char *Name, int Value)
{
    char Line[256];
    FILE *State = fopen("Board.ini", "r");
    FILE *New_State = fopen("Board.ini.power", "w");
    if (State != NULL)
    {
        while (fgets(Line, sizeof Line, State) != NULL)
            if (!Is_Line_Of(Line, Name)) fputs(Line, New_State);
        fclose(State);
    }
    fprintf(New_State, "%s=%d\n", Name, Value);
    fclose(New_State);
    rename("Board.ini.power", "Board.ini");
}

/* 0 reset, 1 shutdown */
int SetFunction_Ext(int X)
{
    const char *Name = X == 0 ? "Reset" : "Shutdown";
    Board_Set(Name, Board_Get(Name, 0) + 1);
    fprintf(stderr, "PowerControl stand-in: %s requested\n", Name);
    return 0;
}
