using System;
using Microsoft.Phone.Controls;
using System.Windows;

namespace Ixmezo.Controls
    {
    /// <summary>
    /// Custom LongListSelector. Wrapper for MeasureOverride()
    /// because of some concurrency issue.
    /// </summary>
    public class LongListSelectorEx : LongListSelector
        {
        /// <summary>
        /// If base measurement throws ArgumentException, it is tried exactly once more; a second
        /// failure is passed on to the caller.
        /// </summary>
        protected override Size MeasureOverride(Size availableSize)
            {
            try
            {
            return base.MeasureOverride(availableSize);
            }
            catch(ArgumentException)
                {
                // this is probably a concurrency issue
                // let's just try again (will probably work)
                return base.MeasureOverride(availableSize);
                }
           }
        }
    }
