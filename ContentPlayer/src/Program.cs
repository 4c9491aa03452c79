using System;

namespace ZalvaTro.ContentPlayer
{
    internal static class Program
    {
        [STAThread]
        private static void Main(string[] args)
        {
            new PlayerCore().Main(args);
        }
    }
}
