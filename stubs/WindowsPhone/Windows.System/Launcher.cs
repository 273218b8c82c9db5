// Stand-in for the phone's Windows.System.Launcher: the URI launched (store, settings) is written to the
// console and kept in Launched.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.System
{
    public static class Launcher
    {
        public static readonly List<Uri> Launched = new List<Uri>();

        public static Task<bool> LaunchUriAsync(Uri uri)
        {
            lock (Launched)
            {
                Launched.Add(uri);
            }

            Console.WriteLine("[launch] " + uri);
            return Task.FromResult(true);
        }
    }
}
