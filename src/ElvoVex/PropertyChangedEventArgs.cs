using System;
using System.Collections.Generic;

namespace ElvoVex
{
    public class PropertyChangedEventArgs : EventArgs
    {
        private readonly Dictionary<InquiryType, object> values;

        public PropertyChangedEventArgs(Dictionary<InquiryType, object> values)
        {
            this.values = values;
        }

        public Dictionary<InquiryType, object> Values
        {
            get { return values; }
        }
    }
}
