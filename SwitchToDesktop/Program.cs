/*
 * Finds which shell mode is active and calls a CommUtils routine to return to the desktop from the
 * start menu or a Metro app; in desktop mode it only prints a message.
 */
using CommTools;
using System;
using System.Diagnostics;

namespace SwitchToDesktop
{
    class Program
    {
        static void Main(string[] args)
        {
            if (CommUtils.IsStartMenu())
            {
                Console.WriteLine("[INFO] Current mode is StartMenu.");
                CommUtils.SwitchBetweenDesktopAndStartMenu();
            }
            else if (CommUtils.IsMetroAppFromWindow(Win32Api.GetForegroundWindow()))
            {
                Console.WriteLine("[INFO] Current mode is MetroApp.");
                CommUtils.SwitchToDesktopFromMetroApp();
            }
            else
            {
                Console.WriteLine("[INFO] Current mode is Desktop.");
            }
        }
    }
}
