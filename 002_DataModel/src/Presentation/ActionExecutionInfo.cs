namespace Fdi.Ui.Presentation {
    using System;
    using System.Collections.Generic;
    using Fdi.Ui.DataModel;

    /// <summary>
    /// Information on a sequence of actions to execute.
    /// </summary>
    internal class ActionExecutionInfo
    {
        private readonly string _title;
        private readonly string _help;
        private readonly IEnumerable<ActionT> _actions;
        private readonly ActionType _actionType;
        /// <summary>
        /// The callback is called once when the sequence ends, with true only if every action
        /// succeeded. A non-null return value is executed next, ahead of any queued sequences.
        /// </summary>
        private readonly Func<bool, ActionExecutionInfo> _completionCallback;

        /// <summary>
        /// Creates a new instance of class <see cref="ActionExecutionInfo"/> for a single action.
        /// </summary>
        /// <param name="title">The title of the pending action window.</param>
        /// <param name="help">The help information.</param>
        /// <param name="action">The action to execute.</param>
        /// <param name="actionType">The type of the action.</param>
        /// <param name="completionCallback">Called on completion; may return a sequence to continue with.</param>
        public ActionExecutionInfo(string title, string help, ActionT action, ActionType actionType, Func<bool, ActionExecutionInfo> completionCallback)
        {
            this._title = title;
            this._help = help;
            // A single action is wrapped in a one-element array so the controller always
            // enumerates Actions the same way.
            this._actions = new ActionT[] { action };
            this._actionType = actionType;
            this._completionCallback = completionCallback;
        }

        /// <summary>
        /// Creates a new instance of class <see cref="ActionExecutionInfo"/> for a sequence of actions.
        /// </summary>
        /// <param name="title">The title of the pending action window.</param>
        /// <param name="help">The help information.</param>
        /// <param name="actions">The actions to execute.</param>
        /// <param name="actionType">The type of the actions.</param>
        /// <param name="completionCallback">Called on completion; may return a sequence to continue with.</param>
        public ActionExecutionInfo(string title, string help, IEnumerable<ActionT> actions, ActionType actionType, Func<bool, ActionExecutionInfo> completionCallback)
        {
            this._title = title;
            this._help = help;
            // The sequence is stored as given and enumerated lazily, one action at a time by the
            // controller. A deferred sequence is therefore evaluated while actions run, and an
            // empty one completes as successful without running any action.
            this._actions = actions;
            this._actionType = actionType;
            this._completionCallback = completionCallback;
        }

        /// <summary>
        /// Gets the title.
        /// </summary>
        public string Title
        {
            get { return this._title; }
        }

        /// <summary>
        /// Gets the help information.
        /// </summary>
        public string Help
        {
            get { return this._help; }
        }

        /// <summary>
        /// Gets the type of the actions.
        /// </summary>
        public ActionType ActionType
        {
            get { return this._actionType; }
        }

        /// <summary>
        /// Gets the actions to execute.
        /// </summary>
        internal IEnumerable<ActionT> Actions
        {
            get { return this._actions; }
        }

        /// <summary>
        /// Gets the callback that is called on completion of the sequence.
        /// </summary>
        public Func<bool, ActionExecutionInfo> CompletionCallback
        {
            get { return this._completionCallback; }
        }
    }
}
