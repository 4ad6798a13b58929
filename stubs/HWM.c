/* Stand-in for the board's hardware monitor library HWM.dll, built as libHWM.so: its readings
   come from the board's state in Board.ini. Where HWM_Text is set there, GetFunction_Ext answers
   -1 and the readings come as text from GetFunction. */
#include "Board.h"

static int Reading(int X)
{
    switch (X)
    {
    case 3: return Board_Get("Fan", 2400);
    case 4: return Board_Get("CPU_Temp", 45);
    case 5: return Board_Get("Vcore", 1250);
    case 6: return Board_Get("Sys_Temp", 38);
    }
    return 0;
}

/* 7 starts the monitor, 0 refreshes it; 3 CPU fan rpm, 4 CPU temperature, 5 Vcore in mV, 6 system temperature. */
int GetFunction_Ext(int X)
{
    if (X == 7 || X == 0) return 1;
    if (Board_Get("HWM_Text", 0) != 0) return -1;
    return Reading(X);
}

/* 19 fan, 17 CPU temperature, 4 Vcore as "+1.250", 16 system temperature; the caller's runtime frees the text. */
char *GetFunction(int X, char *S)
{
    char *Text = malloc(32);
    int Value;
    switch (X)
    {
    case 4:
        Value = Reading(5);
        sprintf(Text, "+%d.%03d", Value / 1000, Value % 1000);
        return Text;
    case 16: Value = Reading(6); break;
    case 17: Value = Reading(4); break;
    case 19: Value = Reading(3); break;
    default: Value = 0; break;
    }
    sprintf(Text, "%d", Value);
    return Text;
}
