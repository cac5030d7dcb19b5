/*
 * Event arguments that carry one NodeDiscover, given to the constructor and not settable from
 * outside afterwards.
 */
using System;
using MFToolkit.Net.XBee;

namespace LaunchPad.Core
{
    public class NodeDiscoverEventArgs : EventArgs
    {
        public NodeDiscoverEventArgs(NodeDiscover nodeDiscover)
        {
            NodeDiscover = nodeDiscover;
        }

        public NodeDiscover NodeDiscover { get; private set; }
    }
}
