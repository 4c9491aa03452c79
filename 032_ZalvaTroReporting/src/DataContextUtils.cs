/*
 * Shared helpers for report data contexts: a table listing every machine under the provider's
 * company, and two tests of whether scheduled content occurs in a time range or at a given moment.
 */
using ContentManager.DataModel;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace ZalvaTro.Reporting
{
    public static class DataContextUtils
    {
        /// <summary>
        /// A null provider yields the table with its columns but no rows.
        /// </summary>
        public static DataTable Players(IDataLookupHelper DataProvider)
        {
            DataTable players = new DataTable("Players");

            players.Columns.Add("ID", typeof(string));
            players.Columns.Add("PlayerName", typeof(string));

            if (DataProvider != null)
            {
                string parentName = string.Empty;
                List<Machine> machines = DataProvider.Company.DescendantMachines.ToList();

                foreach (Machine machine in machines)
                {
                    DataRow newRow = players.NewRow();

                    newRow["ID"] = machine.UniqueId;
                    newRow["PlayerName"] = machine.Name;

                    players.Rows.Add(newRow);
                }
            }

            return players;
        }

        /// <summary>
        /// True as soon as any recurrence yields an occurrence in the window, inset by 1 ms at each
        /// end. Interruptions are checked only when no recurrence does, and any interruption
        /// occurrence also counts as scheduled.
        /// </summary>
        public static bool IsScheduledBetween(IScheduled content, DateTime StartTime, DateTime EndTime)
        {
            bool scheduled = false;

            foreach (var recurrence in content.Recurrences)
            {
                recurrence.IterateDates(StartTime.AddMilliseconds(1), EndTime.AddMilliseconds(-1), delegate(DateTime recurrenceStartTime, DateTime recurrenceEndTime)
                {
                    scheduled = true;
                });

                if (scheduled)
                {
                    break;
                }
            }

            if (!scheduled)
            {
                foreach (var interruption in content.Interruptions)
                {
                    interruption.IterateDates(StartTime.AddMilliseconds(1), EndTime.AddMilliseconds(-1), delegate(DateTime interruptionTime, out bool keepGoing)
                    {
                        scheduled = true;
                        // Always false here, which stops the interruption iteration after its
                        // first occurrence.
                        keepGoing = !scheduled;
                    });

                    if (scheduled)
                    {
                        break;
                    }
                }
            }

            return scheduled;
        }

        /// <summary>
        /// Checks recurrences only; unlike IsScheduledBetween, interruptions are not consulted.
        /// </summary>
        public static bool IsScheduledAt(IScheduled content, DateTime time)
        {
            bool scheduled = false;

            foreach (var recurrence in content.Recurrences)
            {
                if (recurrence.OccursOn(time))
                {
                    scheduled = true;
                    break;
                }
            }

            return scheduled;
        }
    }
}
