/*
 * Holds one time-stamped value: a date-time X and a numeric Y.
 */
using System;

namespace FRStack.Plots
{
    public class PlotDateItem
    {
        public PlotDateItem() { }

        public DateTime X { get; set; }
        public double Y { get; set; }
    }
}
