/*
 * Keeps one process-wide registry of Command objects keyed by integer ID, reached through the
 * static Instance built in the static constructor. Commands enter with their own ID through Add or
 * ObtainCommand, or take the next value of a running counter through AddCommand. Every lookup is a
 * linear scan by ID, and Find returns the first match. SBASConfigMenu finds and replaces its
 * pending command here, and PVTModeCommand and SBASModeCommand remove themselves when they
 * complete.
 */
using System;

namespace Lorlerix.Mmi.BaseClasses
{
    public class CommandManager
    {
        /// <summary>
        /// IDs of the commands that are looked up by a name rather than by their own Ident: the
        /// precision and PPP DQI commands are made under 8 and 33.
        /// </summary>
        public static class Id
        {
            public const int NMEAPrecision = 8;
            public const int NMEAPPPDQI = 33;
            public const int NMEARateA = 103;
            public const int NMEARateB = 104;
        }

        private static CommandManager instance;

        private IXMETRA.ArrayList<Command> commands;
        private int nextID;

        public static CommandManager Instance
        {
            get { return instance; }
        }

        static CommandManager()
        {
            instance = new CommandManager();
        }

        /// <summary>
        /// Only ever sets isWaiting to true, never back to false, so the caller must start it at
        /// false. Removing completedHandler before adding it means repeated calls leave a single
        /// subscription, and any exception from the removal is swallowed. A null command is
        /// ignored.
        /// </summary>
        public static void CheckCommandWaiting(Command command, ref bool isWaiting, EventHandler completedHandler)
        {
            if (command != null)
            {
                if (command.State == Command.CommandState.Waiting)
                {
                    isWaiting = true;
                }

                try
                {
                    command.Completed -= completedHandler;
                }
                catch (Exception)
                {
                }

                command.Completed += completedHandler;
            }
        }

        public CommandManager()
        {
            nextID = 0;
            commands = new IXMETRA.ArrayList<Command>();
        }

        /// <summary>
        /// An existing command with the same ID is swapped for the new one at the same position, so
        /// list order is kept. For example, with IDs [5, 7, 9], adding a new 7 removes the old one
        /// at index 1 and inserts the new one at index 1. A new ID is appended.
        /// </summary>
        public void Add(Command command)
        {
            Command existing = Find(command.ID);
            if (existing == null)
            {
                commands.Add(command);
                return;
            }

            int index = commands.List.IndexOf(existing);
            commands.List.Remove(existing);
            commands.Insert(index, command);
        }

        /// <summary>
        /// IDs come from nextID, which starts at 0 and rises by one per call. The counter does not
        /// take into account IDs added through Add or ObtainCommand.
        /// </summary>
        public Command AddCommand(string name)
        {
            Command command = new Command(nextID);
            command.Name = name;
            commands.Add(command);
            nextID++;
            return command;
        }

        public void Remove(Command cmd)
        {
            Remove(cmd.ID);
        }

        public void Remove(int id)
        {
            Command command = Find(id);
            if (command != null)
            {
                commands.List.Remove(command);
            }
        }

        /// <summary>
        /// Returns the registered command for id, or creates and registers a bare Command with that
        /// id. Calling it again with the same id returns the same object.
        /// </summary>
        public Command ObtainCommand(int id)
        {
            Command command = Find(id);
            if (command != null)
            {
                return command;
            }

            command = new Command(id);
            commands.Add(command);
            return command;
        }

        /// <summary>
        /// Scans the whole list in order and returns null when no command has the ID.
        /// </summary>
        public Command Find(int id)
        {
            foreach (Command command in commands)
            {
                if (command.ID == id)
                {
                    return command;
                }
            }
            return null;
        }
    }
}
