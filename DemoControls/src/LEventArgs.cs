/*
 * Event arguments carrying one untyped payload, set at construction and replaceable later through
 * Value.
 */
using System;

namespace DemoControls {
    public class LEventArgs : EventArgs {
        private object storedValue;

        public LEventArgs(object value) {
            Value = value;
        }

        /// <summary>
        /// Accepts any object, including null; handlers must cast it themselves.
        /// </summary>
        public object Value {
            get { return storedValue; }
            set { storedValue = value; }
        }
    }
}
