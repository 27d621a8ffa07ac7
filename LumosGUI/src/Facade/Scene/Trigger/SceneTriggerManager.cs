/*
 * Answers GUI questions about scene trigger expressions by looking them up over the current GUI
 * session. It lists trigger names, returns examples for one trigger, and checks whether user input
 * fully matches a trigger's regular expression. Every query does a fresh lookup, and without a
 * connection the results fall back to empty lists, null or false.
 */
using System.Collections.ObjectModel;
using System.Linq;
using Lumos.GUI.Connection;
using Lumos.GUI.Exceptions;
using org.symefen.lumos.Kernel.Command;
using org.symefen.lumos.Kernel.Scene.Trigger;

namespace Lumos.GUI.Facade.Scene.Trigger
{
    public class SceneTriggerManager
    {
        /// <summary>
        /// Created once when the type is initialised; getInstance hands out this one object.
        /// </summary>
        private static readonly SceneTriggerManager instance = new SceneTriggerManager();

        private SceneTriggerManager()
        {
        }

        public static SceneTriggerManager getInstance()
        {
            return instance;
        }

        /// <summary>
        ///     Tests whether the given input is a valid value for the given trigger definition
        /// </summary>
        /// <param name="name">the name of the trigger definition object</param>
        /// <param name="input">the user input which should be validated</param>
        /// <returns>true on match, false otherwise</returns>
        public bool isValidInput(string name, string input)
        {
            TriggerObject v = GetExpression(name);
            if (v != null)
            {
                var m = v.Expression.Match(input);
                // Match finds the first match anywhere in the input, so the matched text must also
                // equal the whole input. With the expression \d+ and input "12a", the match is
                // "12", which differs from "12a", so the result is false.
                return m.Success && m.Value.Equals(input);
            }
            return false;
        }

        public ReadOnlyCollection<string> TriggerNames
        {
            // Each read performs a new lookup and builds a new list of names.
            get { return ValidExpressions.Select(c => c.Name).ToList().AsReadOnly(); }
        }

        public ReadOnlyCollection<string> getTriggerExamplesFor(string name)
        {
            var res = new System.Collections.Generic.List<string>();
            TriggerObject v = GetExpression(name);
            if (v != null)
                res.AddRange(v.Examples);
            return res.AsReadOnly();
        }

        private ReadOnlyCollection<TriggerObject> ValidExpressions
        {
            get
            {
                try
                {
                    var session = ConnectionManager.getInstance().GuiSession;
                    ICommand lookupCommand = session.getLookupCommand("/SceneTriggerManager/Expressions");
                    // The cast expects a read-only collection of trigger objects; only
                    // NotConnectedException is caught here, and other exceptions propagate.
                    return (ReadOnlyCollection<TriggerObject>) lookupCommand.execute();
                }
                catch (NotConnectedException)
                {
                    return new System.Collections.Generic.List<TriggerObject>().AsReadOnly();
                }
            }
        }

        private TriggerObject GetExpression(string name)
        {
            try
            {
                var session = ConnectionManager.getInstance().GuiSession;
                ICommand lookupCommand = session.getLookupCommand("/SceneTriggerManager/Expressions/" + name);
                // The name is appended to the lookup path as given; a result that is not a
                // TriggerObject becomes null, as does a missing connection.
                return lookupCommand.execute() as TriggerObject;
            }
            catch (NotConnectedException)
            {
                return null;
            }
        }
    }
}
