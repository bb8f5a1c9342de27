/*
 * One call from a Flash movie through ExternalInterface: the function's name and its arguments,
 * decoded from the request XML (strings, numbers as double, booleans, null, arrays as ArrayList,
 * objects as Hashtable).
 */
using System;
using System.Collections;

namespace Flash.External
{
    public class ExternalInterfaceCall
    {
        private string _functionName;
        private ArrayList _arguments = new ArrayList();

        public ExternalInterfaceCall(string functionName)
        {
            this._functionName = functionName;
        }

        /// <summary>The name of the function that the movie called.</summary>
        public string FunctionName
        {
            get { return this._functionName; }
        }

        /// <summary>The arguments in the order the movie passed them.</summary>
        public object[] Arguments
        {
            get { return this._arguments.ToArray(); }
        }

        internal void AddArgument(object argument)
        {
            this._arguments.Add(argument);
        }
    }
}
