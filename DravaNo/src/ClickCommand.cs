namespace DravaNo
{
    /// <summary>
    /// A click on a ribbon, menu or toolbar control: the ribbon id of the command and the action
    /// (the CoralPE keyword) it runs.
    /// </summary>
    class ClickCommand
    {
        private string _strID;
        private string _strAction;

        public ClickCommand(string aID, string aAction)
        {
            _strID = aID;
            _strAction = aAction;
        }

        public string ID
        {
            get { return _strID; }
        }

        public string Action
        {
            get { return _strAction; }
            set { _strAction = value; }
        }
    }
}
