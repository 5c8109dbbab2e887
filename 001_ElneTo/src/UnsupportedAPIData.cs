/*
 * An exception whose message is the reason passed to its constructor.
 */
using System;

namespace ElneTo
{
    public class UnsupportedAPIData : System.Exception
    {
        public UnsupportedAPIData(string reason)
        : base(reason)
        {

        }
    }
}
