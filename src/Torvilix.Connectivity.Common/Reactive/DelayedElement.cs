/*
 * Holds an element with the UTC time it was inserted and the delay assigned to it; the constructor
 * does not set the extraction time, so it stays at its default until assigned.
 */
using System;

namespace Torvilix.Connectivity.Common.Reactive
{
    public class DelayedElement<T>
    {
        public DelayedElement(T element, DateTime insertionTimeUtc, TimeSpan delay)
        {
            Element = element;
            InsertionTimeUtc = insertionTimeUtc;
            Delay = delay;
        }

        public T Element { get; set; }
        public DateTime InsertionTimeUtc { get; set; }
        public DateTime ExtractionTimeUtc { get; set; }

        public TimeSpan Delay { get; set; }
    }
}
