using System;
using System.Collections.Generic;
using System.Net;

namespace MellaLor.Utilities.ElvoLix.TimeAndBilling
{
    /// <summary>
    /// A phase or a task of a code set. A phase has Code equal to PhaseCode; a task names the
    /// phase it belongs to.
    /// </summary>
    [Serializable]
    public class PhaseTaskInfo
    {
        public PhaseTaskInfo()
        {
        }

        /// <summary>
        /// A phase.
        /// </summary>
        public PhaseTaskInfo(string id, string code, string description, string phaseTaskListId, string phaseTaskListName)
        {
            ID = id;
            Code = code;
            Description = description;
            PhaseCode = code;
            PhaseTaskListId = phaseTaskListId;
            PhaseTaskListName = phaseTaskListName;
        }

        /// <summary>
        /// A task of the phase phaseCode.
        /// </summary>
        public PhaseTaskInfo(string id, string code, string description, string phaseCode, string phaseId, string phaseDescription, string phaseTaskListName)
        {
            ID = id;
            Code = code;
            Description = description;
            PhaseCode = phaseCode;
            PhaseId = phaseId;
            PhaseDescription = phaseDescription;
            PhaseTaskListName = phaseTaskListName;
        }

        public string ID { get; set; }

        public string Code { get; set; }

        public string Description { get; set; }

        public string PhaseCode { get; set; }

        public string PhaseId { get; set; }

        public string PhaseDescription { get; set; }

        public string PhaseTaskListId { get; set; }

        public string PhaseTaskListName { get; set; }

        /// <summary>
        /// The text shown in lists, e.g. "L100 - Case Assessment"; empty for an empty entry.
        /// </summary>
        public string Display
        {
            get
            {
                if (string.IsNullOrEmpty(Code))
                {
                    return Description ?? string.Empty;
                }

                return string.IsNullOrEmpty(Description) ? Code : Code + " - " + Description;
            }
        }
    }

    /// <summary>
    /// A code set: its phases followed by their tasks.
    /// </summary>
    [Serializable]
    public class PhaseTask
    {
        public PhaseTask()
        {
            TaskList = new List<PhaseTaskInfo>();
        }

        public PhaseTask(string id, string name, bool isActive, List<PhaseTaskInfo> taskList, string code)
        {
            ID = id;
            Name = name;
            IsActive = isActive;
            TaskList = taskList ?? new List<PhaseTaskInfo>();
            Code = code;
        }

        public string ID { get; set; }

        public string Name { get; set; }

        public string Code { get; set; }

        public bool IsActive { get; set; }

        public List<PhaseTaskInfo> TaskList { get; set; }

        /// <summary>
        /// The text shown in lists: the name, or the code when there is no name.
        /// </summary>
        public string Display
        {
            get { return string.IsNullOrEmpty(Name) ? Code ?? string.Empty : Name; }
        }
    }

    /// <summary>
    /// Code sets with the status of the call that listed them. AddRange keeps this list's status.
    /// </summary>
    [Serializable]
    public class PhaseTaskList : List<PhaseTask>
    {
        public PhaseTaskList()
        {
        }

        public PhaseTaskList(HttpStatusCode statusCode)
        {
            StatusCode = statusCode;
        }

        public HttpStatusCode StatusCode { get; set; }
    }

    /// <summary>
    /// Lists the code sets kept below ResourcePath.
    /// </summary>
    [Serializable]
    public class TaskCodesRequest
    {
        public string ResourcePath { get; set; }
    }

    [Serializable]
    public class TaskCodesResponse
    {
        public PhaseTaskList PhaseTasks { get; set; }

        public HttpStatusCode StatusCode { get; set; }
    }
}
