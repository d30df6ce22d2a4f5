using System;
using System.Reflection;
using System.Text;
using DirectShowLib;
using log4net;

namespace SharpAnimator
{
    /// <summary>
    /// Writes a filter graph's filters and their pin connections to the log.
    /// </summary>
    internal class MapGraph
    {
        private static ILog logger = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        private IFilterGraph2 _graph;

        public MapGraph(IFilterGraph2 graph)
        {
            _graph = graph;
        }

        /// <summary>
        /// Does nothing unless ApplicationSettings.Instance.LogGraphs is on. Each filter is listed
        /// by name, with each of its pins and the filter and pin it is connected to.
        /// </summary>
        public void DumpGraph(string title)
        {
            if (!ApplicationSettings.Instance.LogGraphs)
                return;

            StringBuilder sb = new StringBuilder("Graph " + title);
            IEnumFilters filters;
            DsError.ThrowExceptionForHR(_graph.EnumFilters(out filters));
            IBaseFilter[] found = new IBaseFilter[1];
            while (filters.Next(1, found, IntPtr.Zero) == 0)
            {
                sb.AppendLine().Append(FilterName(found[0]));
                foreach (PinDirection dir in new PinDirection[] { PinDirection.Input, PinDirection.Output })
                {
                    IPin pin;
                    for (int i = 0; (pin = DsFindPin.ByDirection(found[0], dir, i)) != null; i++)
                    {
                        IPin other;
                        pin.ConnectedTo(out other);
                        sb.AppendLine().Append("    " + dir + " " + PinName(pin) + (other == null ? " not connected" : (dir == PinDirection.Input ? " <- " : " -> ") + PinName(other)));
                    }
                }
            }
            logger.Info(sb.ToString());
        }

        private static string FilterName(IBaseFilter filter)
        {
            FilterInfo fi;
            filter.QueryFilterInfo(out fi);
            return fi.achName;
        }

        private static string PinName(IPin pin)
        {
            PinInfo pi;
            pin.QueryPinInfo(out pi);
            return FilterName(pi.filter) + "." + pi.name;
        }
    }
}
