/* Stand-in for the board's CPU library MFCCPU.dll (entry point GBFunc2), built as libMFCCPU.so:
   the CPU's clock, BCLK and ratio come from the board's state in Board.ini, as text with two
   decimals, written into the caller's 255-character buffer. */
#include "Board.h"

int GBFunc2(int Var1, int Var2, char *Param1, char *Param2)
{
    int BCLK = Board_Get("BCLK", 133);
    int Ratio = Board_Get("Ratio", 20);
    switch (Var1)
    {
    case -1: strcpy(Param2, "0"); break; /* the CPU port */
    case 0: break; /* selects the port in Param1 */
    case 14: strcpy(Param2, "Stand-in CPU"); break;
    case 25: sprintf(Param2, "%d.00", BCLK * Ratio); break;
    case 26: sprintf(Param2, "%d.00", BCLK); break;
    case 28: sprintf(Param2, "%d.00", Ratio); break;
    }
    return 0;
}
