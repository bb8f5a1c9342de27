using System;

namespace Flash.External
{
    /// <summary>
    /// Event data container used for the 'external interface call'
    /// events.
    /// </summary>
    public class ExternalInterfaceCallEventArgs : EventArgs
    {
        private ExternalInterfaceCall _functionCall = null;

        /// <summary>
        /// Instantiates a new ExternalInterfaceCallEventArgs.
        /// </summary>
        /// <param name='functionCall'>The 'external interface
        /// call' data that will be held</param>
        public ExternalInterfaceCallEventArgs(ExternalInterfaceCall functionCall)
            : base()
        {
            this._functionCall = functionCall;
        }

        /// <summary>The function call payload</summary>
        public ExternalInterfaceCall FunctionCall
        {
            get { return this._functionCall; }
        }
    }
}
