// Stand-in for the game's launcher, which is not to be had here: it only notes that it was started.
using System;
using System.IO;

namespace NPS_NpokerSlot_launcher
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "launched.log"), string.Join(" ", args) + Environment.NewLine);
        }
    }
}
