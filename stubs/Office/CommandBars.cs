// Stand-in for Office core's command bars (Microsoft.Office.Core: CommandBars, CommandBar, controls, buttons with
// their Click event). A host or test presses a button through CommandBarControl.Execute(), which raises Click.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace Microsoft.Office.Core
{
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);
    public delegate void _CommandBarsEvents_OnUpdateEventHandler();

    public interface CommandBars : IEnumerable
    {
        int Count { get; }
        CommandBar this[object Index] { get; }
        CommandBar ActiveMenuBar { get; }
        CommandBar Add(object Name, object Position, object MenuBar, object Temporary);
        event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;
    }

    public interface CommandBar
    {
        string Name { get; set; }
        MsoBarPosition Position { get; set; }
        MsoBarProtection Protection { get; set; }
        bool Visible { get; set; }
        bool BuiltIn { get; }
        CommandBarControls Controls { get; }
        void Reset();
        void Delete();
    }

    public interface CommandBarControls : IEnumerable
    {
        int Count { get; }
        CommandBarControl this[object Index] { get; }
        CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary);
    }

    public interface CommandBarControl
    {
        MsoControlType Type { get; }
        string Caption { get; set; }
        string Tag { get; set; }
        bool Visible { get; set; }
        bool Enabled { get; set; }
        bool BeginGroup { get; set; }
        string DescriptionText { get; set; }
        void Execute();
        void Delete(object Temporary = null);
    }

    public interface CommandBarButton : CommandBarControl
    {
        stdole.IPictureDisp Picture { get; set; }
        stdole.IPictureDisp Mask { get; set; }
        event _CommandBarButtonEvents_ClickEventHandler Click;
    }

    public interface CommandBarPopup : CommandBarControl
    {
        CommandBarControls Controls { get; }
    }

    internal class CommandBarsImpl : CommandBars
    {
        private readonly List<CommandBarImpl> bars = new List<CommandBarImpl>();

        public CommandBarsImpl()
        {
            // Only these seven built-in bars exist in this stub; PowerPoint's CommandBars holds
            // many more, so naming a bar missing here gives the ArgumentException below.
            foreach (string name in new[] { "Menu Bar", "Standard", "Formatting", "Frames", "Thumbnails", "Shapes", "Text" })
                bars.Add(new CommandBarImpl(this, name, name == "Menu Bar" ? MsoBarPosition.msoBarMenuBar
                    : (name == "Standard" || name == "Formatting") ? MsoBarPosition.msoBarTop : MsoBarPosition.msoBarPopup, true));
        }

        public int Count { get { return bars.Count; } }

        public CommandBar this[object Index]
        {
            get
            {
                if (Index is string)
                {
                    CommandBarImpl bar = bars.Find(b => string.Equals(b.Name, (string)Index, StringComparison.OrdinalIgnoreCase));
                    if (bar == null) throw new ArgumentException("Invalid procedure call or argument: no command bar named " + Index);
                    return bar;
                }
                int i = Convert.ToInt32(Index);
                if (i < 1 || i > bars.Count) throw new ArgumentException("Invalid procedure call or argument: command bar " + i);
                return bars[i - 1];
            }
        }

        public CommandBar ActiveMenuBar { get { return bars[0]; } }

        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            string name = Name as string ?? "Custom " + (bars.Count + 1);
            if (bars.Exists(b => b.Name == name)) throw new ArgumentException("Invalid procedure call or argument: command bar " + name + " exists");
            // MenuBar and Temporary are ignored here; in Office, MenuBar true makes the new bar
            // replace the active menu bar, and Temporary true deletes the bar when the application
            // closes.
            CommandBarImpl bar = new CommandBarImpl(this, name, Position is MsoBarPosition ? (MsoBarPosition)Position : MsoBarPosition.msoBarTop, false);
            bars.Add(bar);
            return bar;
        }

        public event _CommandBarsEvents_OnUpdateEventHandler OnUpdate;

        /// <summary>Raises OnUpdate, as Office does when the selection or the window changes.</summary>
        public void RaiseUpdate()
        {
            if (OnUpdate != null) OnUpdate();
        }

        internal void Remove(CommandBarImpl bar) { bars.Remove(bar); }

        public IEnumerator GetEnumerator() { return new List<CommandBarImpl>(bars).GetEnumerator(); }
    }

    internal class CommandBarImpl : CommandBar
    {
        private readonly CommandBarsImpl owner;

        public CommandBarImpl(CommandBarsImpl owner, string name, MsoBarPosition position, bool builtIn)
        {
            this.owner = owner;
            Name = name;
            Position = position;
            BuiltIn = builtIn;
            Visible = builtIn && position != MsoBarPosition.msoBarPopup;
            // Every bar starts with no controls here, built-in ones too, whereas Office's built-in
            // bars come filled with its own commands, so counts and indexes on them differ.
            Controls = new CommandBarControlsImpl();
        }

        public string Name { get; set; }
        public MsoBarPosition Position { get; set; }
        public MsoBarProtection Protection { get; set; }
        public bool Visible { get; set; }
        public bool BuiltIn { get; private set; }
        public CommandBarControls Controls { get; private set; }

        /// <summary>Takes the bar back to its built-in state: every added control goes.</summary>
        public void Reset() { ((CommandBarControlsImpl)Controls).Clear(); }

        public void Delete()
        {
            if (BuiltIn) throw new COMException("A built-in command bar cannot be deleted.");
            owner.Remove(this);
        }
    }

    internal class CommandBarControlsImpl : CommandBarControls
    {
        private readonly List<CommandBarControlImpl> controls = new List<CommandBarControlImpl>();

        public int Count { get { return controls.Count; } }

        public CommandBarControl this[object Index]
        {
            get
            {
                if (Index is string)
                {
                    CommandBarControlImpl c = controls.Find(x => x.Caption == (string)Index);
                    if (c == null) throw new ArgumentException("Invalid procedure call or argument: no control " + Index);
                    return c;
                }
                return controls[Convert.ToInt32(Index) - 1];
            }
        }

        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            MsoControlType type = Type is MsoControlType ? (MsoControlType)Type : MsoControlType.msoControlButton;
            // Edit, dropdown and combo box types all become plain buttons here, and Id is ignored;
            // Office gives a combo box object for those types and a copy of the built-in control
            // for a nonzero Id.
            CommandBarControlImpl control = type == MsoControlType.msoControlPopup
                ? (CommandBarControlImpl)new CommandBarPopupImpl(this) : new CommandBarButtonImpl(this, type);
            if (Parameter is string) control.Parameter = (string)Parameter;
            int before = Before is int ? (int)Before : 0;
            if (before >= 1 && before <= controls.Count) controls.Insert(before - 1, control);
            else controls.Add(control);
            return control;
        }

        internal void Remove(CommandBarControlImpl control) { controls.Remove(control); }
        internal void Clear() { controls.Clear(); }

        public IEnumerator GetEnumerator() { return new List<CommandBarControlImpl>(controls).GetEnumerator(); }
    }

    internal abstract class CommandBarControlImpl : CommandBarControl
    {
        private readonly CommandBarControlsImpl owner;

        protected CommandBarControlImpl(CommandBarControlsImpl owner, MsoControlType type)
        {
            this.owner = owner;
            Type = type;
            Visible = true;
            Enabled = true;
            Caption = "";
            Tag = "";
        }

        public MsoControlType Type { get; private set; }
        public string Caption { get; set; }
        public string Tag { get; set; }
        public string Parameter { get; set; }
        public bool Visible { get; set; }
        public bool Enabled { get; set; }
        public bool BeginGroup { get; set; }
        public string DescriptionText { get; set; }
        public abstract void Execute();
        public void Delete(object Temporary = null) { owner.Remove(this); }
    }

    internal class CommandBarButtonImpl : CommandBarControlImpl, CommandBarButton
    {
        public CommandBarButtonImpl(CommandBarControlsImpl owner, MsoControlType type) : base(owner, type) { }

        public stdole.IPictureDisp Picture { get; set; }
        public stdole.IPictureDisp Mask { get; set; }
        public event _CommandBarButtonEvents_ClickEventHandler Click;

        /// <summary>Presses the button: raises Click when the button is enabled.</summary>
        public override void Execute()
        {
            if (!Enabled) throw new COMException("The command is disabled.");
            bool cancelDefault = false;
            // Only handlers attached to this one object run; in Office, Click fires for every
            // button that shares this button's Tag.
            if (Click != null) Click(this, ref cancelDefault);
        }
    }

    internal class CommandBarPopupImpl : CommandBarControlImpl, CommandBarPopup
    {
        public CommandBarPopupImpl(CommandBarControlsImpl owner) : base(owner, MsoControlType.msoControlPopup)
        {
            Controls = new CommandBarControlsImpl();
        }

        public CommandBarControls Controls { get; private set; }
        public override void Execute() { }
    }
}
