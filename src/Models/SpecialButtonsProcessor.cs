/*
 * Maps special-button names to commands. RegisterCommand adds or replaces the command for a name,
 * and ProcessSpecialButton runs that command only if it is registered and can execute, doing
 * nothing otherwise.
 */
using System.Collections.Generic;
using Catel.MVVM;

namespace BraleLin.Models
{
    /// <summary>
    /// Runs the command registered under a special button's name, when it can execute.
    /// </summary>
    internal class SpecialButtonsProcessor : ISpecialButtonsProcessor
    {
        private readonly Dictionary<string, Command> _commands = new Dictionary<string, Command>();

        public void RegisterCommand(string name, Command command)
        {
            // The indexer replaces an earlier command of the same name instead of throwing.
            _commands[name] = command;
        }

        public void UnregisterAllCommands()
        {
            _commands.Clear();
        }

        public void ProcessSpecialButton(string name)
        {
            // Names must match exactly, including case; an unknown name is ignored.
            if (_commands.TryGetValue(name, out var command) && command.CanExecute())
            {
                command.Execute();
            }
        }
    }
}
