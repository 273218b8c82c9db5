using System;
using System.Threading.Tasks;
using System.Windows;
using Xunit;

namespace Ixmezo.Tests.LockScreen
{
    internal static class UiThread
    {
        /// <summary>Runs the action on the phone's UI thread, where the app and the agent call it, and waits for it.</summary>
        public static T Run<T>(Func<T> action)
        {
            var done = new TaskCompletionSource<T>();
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    done.SetResult(action());
                }
                catch (Exception e)
                {
                    done.SetException(e);
                }
            });
            return done.Task.WaitAsync(TimeSpan.FromSeconds(20)).GetAwaiter().GetResult();
        }

        /// <summary>The width and height that a JPEG's frame header gives.</summary>
        public static Tuple<int, int> JpegSize(byte[] jpeg)
        {
            Assert.True(jpeg[0] == 0xFF && jpeg[1] == 0xD8 && jpeg[jpeg.Length - 2] == 0xFF && jpeg[jpeg.Length - 1] == 0xD9);
            int i = 2;
            while (jpeg[i + 1] != 0xC0)
            {
                i += 2 + (jpeg[i + 2] << 8 | jpeg[i + 3]);
            }

            return Tuple.Create(jpeg[i + 7] << 8 | jpeg[i + 8], jpeg[i + 5] << 8 | jpeg[i + 6]);
        }
    }
}
