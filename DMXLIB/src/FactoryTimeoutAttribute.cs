/*
 * Class attribute carrying a timeout in milliseconds, fixed by the constructor; at most one per
 * class and not inherited.
 */
using System;

namespace DMXLIB
{
    [AttributeUsage(AttributeTargets.Class, Inherited = false, AllowMultiple = false)]
    public class FactoryTimeoutAttribute: Attribute
    {
        private readonly int timeOutInMs;
        public FactoryTimeoutAttribute(int timeoutInMs)
        {
            timeOutInMs = timeoutInMs;
        }

        public int TimeoutInMs
        {
            get { return timeOutInMs; }
        }
    }
}
