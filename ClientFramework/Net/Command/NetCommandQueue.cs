/*
 * Keeps commands waiting to be sent, in order, with retried and cancelled commands put back at the
 * front and new ones at the back. A separate counter mirrors the list length so Count and the
 * early checks in Get and ContainsCommand can read it without the lock; it is changed with
 * Interlocked inside the lock whenever the list changes. Get hands out the first commands whose
 * prerequisites are met, so blocked commands stay in place while later ones pass them.
 */
using System.Collections.Generic;
using System.Threading;

namespace BelsaNex.ClientFramework.Net.Command
{

    public class NetCommandQueue
    {

        private readonly NetCommandHandler handler;

        private List<NetCommand> commandQueue;
        private int tasksQueued;

        public NetCommandQueue(NetCommandHandler handler)
        {
            this.handler = handler;
            commandQueue = new List<NetCommand>();
        }

        public int Count()
        {
            return tasksQueued;
        }

        /// <summary>
        /// Used for retries and cancelled requests so they go out before anything queued later;
        /// null is ignored.
        /// </summary>
        public void Insert(NetCommand command)
        {
            if (command == null)
                return;

            lock (commandQueue)
            {
                commandQueue.Insert(0, command);
                Interlocked.Increment(ref tasksQueued);
            }
        }

        public void Add(NetCommand command)
        {
            if (command == null)
                return;

            lock (commandQueue)
            {
                commandQueue.Add(command);
                Interlocked.Increment(ref tasksQueued);
            }
        }

        /// <summary>
        /// The counter drops only if the command was actually in the list, so removing an
        /// already-sent command leaves it unchanged.
        /// </summary>
        public void Remove(NetCommand command)
        {
            if (command == null)
                return;

            lock (commandQueue)
            {
                // Found the task remove it
                if (commandQueue.Remove(command))
                {
                    // Decrement command count
                    Interlocked.Decrement(ref tasksQueued);
                }
            }
        }

        /// <summary>
        /// Returns null when nothing waits. Otherwise the array has Min(max, waiting) slots filled
        /// in order with available commands, and when fewer are available the rest stay null. E.g.
        /// queue [A blocked, B, C] with max 1 returns [B] and leaves [A, C].
        /// </summary>
        public NetCommand[] Get(int max)
        {
            // Peek
            if (tasksQueued == 0)
                return null;

            lock (commandQueue)
            {
                if (commandQueue.Count == 0)
                    return null;

                // The maximum number of commands we can return
                var commandCount = System.Math.Min(max, commandQueue.Count);
                var commands = new NetCommand[commandCount];

                // Insert the next available commands up to the available space
                for (var i = 0; i < commandCount; i++)
                {
                    var command = RemoveNextAvailableCommand();
                    commands[i] = command;
                    if (command == null)
                        break;
                }

                return commands;
            }
        }

        /// <summary>
        /// The caller must hold the lock on the list; removes and returns the first command without
        /// a prerequisite or with a met one, or null.
        /// </summary>
        private NetCommand RemoveNextAvailableCommand()
        {
            // Look for the next command that is available to send
            for (var i = 0; i < commandQueue.Count; i++)
            {
                var command = commandQueue[i];
                // Command does not contain a prerequisite or it is met
                if (command.Prerequisite == null || command.Prerequisite.IsMet())
                {
                    // Remove from the list and return the command
                    commandQueue.RemoveAt(i);
                    Interlocked.Decrement(ref tasksQueued);
                    return command;
                }
            }
            // All commands require prerequisites
            return null;
        }

        public bool ContainsCommand(string commandText)
        {
            // Peek
            if (tasksQueued == 0)
                return false;

            lock (commandQueue)
            {
                if (commandQueue.Count == 0)
                    return false;

                foreach (var command in commandQueue)
                {
                    if (command.Command.Equals(commandText, System.StringComparison.Ordinal))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Calls ClearEvents on each command before dropping it, and sets the counter straight to
        /// zero.
        /// </summary>
        public void Clear()
        {
            lock (commandQueue)
            {
                // Reset data structures
                for (var i = 0; i < commandQueue.Count; i++)
                {
                    NetCommand command = commandQueue[i];
                    if (command != null)
                        command.ClearEvents();
                }

                commandQueue.Clear();
                tasksQueued = 0;
            }
        }

    }

}
