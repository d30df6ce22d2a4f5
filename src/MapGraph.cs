// SKELETON: replaced by issue 6
using System;
using DirectShowLib;

namespace SharpAnimator
{
    internal class MapGraph
    {
        public MapGraph(IFilterGraph2 graph) { }
        public void DumpGraph(string title) { }
    }
}
