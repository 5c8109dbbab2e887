/*
 * An exception type that wraps an inner exception and carries three extra string properties, all
 * set separately by callers.
 */
using System;


namespace ElneTo
{
    public class LandeTorException:Exception
    {
        /// <summary>
        /// The only constructor takes just message and inner, so Url, RequestAsStr and Description
        /// stay null until assigned.
        /// </summary>
        public LandeTorException(string message, Exception inner):base(message, inner)
        {
       
        }
        public string Url
        {
            get;
            set;
        }
        public string RequestAsStr
        {
            get;
            set;
        }

        public string Description
        {
            get;
            set;
        }
    }
}
