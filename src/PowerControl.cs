/*
 * Set_To_Reset passes 0 and Set_To_Shutdown passes 1 to SetFunction_Ext, a native export of
 * PowerControl.dll.
 */
using System.Runtime.InteropServices;

namespace MiniWERServer
{
    class PowerControl
    {
        [DllImport("PowerControl.dll")]
        public static extern int SetFunction_Ext(int X);


        public void Set_To_Reset()
        {
            SetFunction_Ext(0);
        }

        public void Set_To_Shutdown()
        {
            SetFunction_Ext(1);
        }

    }
}
