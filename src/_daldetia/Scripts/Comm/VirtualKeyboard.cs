/*
 * Shows, hides and positions the Windows on-screen keyboards by starting external programs and
 * posting a window message through user32. ExternalCall starts a process and returns it without
 * waiting for it to finish.
 */
using System;
using UnityEngine;

public class VirtualKeyboard : MonoBehaviour
{
    public static VirtualKeyboard Instance;

    void Awake()
    {
        // Assigned on every Awake with no duplicate check, so the last instance to wake is the one
        // kept.
        Instance = this;
    }

    [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "FindWindow")]
    extern static System.IntPtr FindWindow(string sClassName, string sAppName);

    [System.Runtime.InteropServices.DllImport("user32", EntryPoint = "PostMessage")]
    private static extern bool PostMessage(System.IntPtr hWnd, uint Msg, int wParam, int lParam);


    public void ShowTouchKeyboard()
    {
        // The window is not hidden for this call, so the program is started through the shell.
        ExternalCall("C:\\Program Files\\Common Files\\Microsoft Shared\\ink\\tabtip.exe", null, false);
    }

    public void HideTouchKeyboard()
    {
        uint WM_SYSCOMMAND = 0x0112;
        int SC_CLOSE = 0xF060;
        // Finds the keyboard window by its class name and posts it a close system command;
        // PostMessage returns without waiting for the window to handle it.
        var handle = FindWindow("IPTip_Main_Window", null);
        PostMessage(handle, WM_SYSCOMMAND, SC_CLOSE, 0);
    }

    /// <summary>
    /// Sets the position and size of the on-screen keyboard in the system.
    /// </summary>
    /// <param name="rect">Desired position and size.</param>
    public void RepositionOnScreenKeyboard(Rect rect)
    {
        // Each coordinate is cast to int, truncating fractions (x = 120.7 is written as 120), and
        // each value is written by its own REG run.
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowLeft /t REG_DWORD /d " + (int)rect.x + " /f", true);
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowTop /t REG_DWORD /d " + (int)rect.y + " /f", true);
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowWidth /t REG_DWORD /d " + (int)rect.width + " /f", true);
        ExternalCall("REG", "ADD HKCU\\Software\\Microsoft\\Osk /v WindowHeight /t REG_DWORD /d " + (int)rect.height + " /f", true);
    }

    private System.Diagnostics.Process ExternalCall(string filename, string arguments, bool hideWindow)
    {
        System.Diagnostics.ProcessStartInfo startInfo = new System.Diagnostics.ProcessStartInfo();
        startInfo.FileName = filename;
        startInfo.Arguments = arguments;

        // Hiding needs UseShellExecute false, which allows the output redirection and lets
        // CreateNoWindow suppress the console.
        if (hideWindow)
        {
            startInfo.RedirectStandardOutput = true;
            startInfo.RedirectStandardError = true;

            startInfo.UseShellExecute = false;
            startInfo.CreateNoWindow = true;
        }

        System.Diagnostics.Process process = new System.Diagnostics.Process() { StartInfo = startInfo };
        process.Start();

        return process;
    }
}
