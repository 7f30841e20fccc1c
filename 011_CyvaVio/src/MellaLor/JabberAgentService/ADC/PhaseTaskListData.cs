/*
 * Models phase/task lists. Each PhaseTaskData has an ID, a name, an active flag and arrays of
 * phases and tasks. Each task also carries its phase's code, ID and description and the list name.
 */
using System;
using System.Xml.Serialization;
using CyvaVio.Desktop.Agent;
using CyvaVio.Desktop.Agent.ADC;
using MellaLor.Utilities;

namespace MellaLor.JabberAgentService.ADC
{
    [XMLSerializerTransform(ResourceName = "PhaseTaskListData.xslt")]
    public class PhaseTaskListData
    {
        public PhaseTaskData[] PhaseTaskList { get; set; }
    }

    public class PhaseTaskData
    {
        public string ID { get; set; }
        public string Name { get; set; }
        public string IsActive { get; set; }

        /// <summary>
        /// IsActive is lower-cased before the comparison, so "True" and "TRUE" count as active,
        /// while "1" or "yes" do not.
        /// </summary>
        public bool IsPhaseTaskActive
        {
            get { return IsActive.ToLower().Equals("true"); }
        }
        public PhaseData[] Phases { get; set; }
        public TaskData[] Tasks { get; set; }
    }

    public class PhaseData
    {
        public string ID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string PhaseTaskListId { get; set; }
        public string PhaseTaskListName { get; set; }
    }

    public class TaskData
    {
        public string ID { get; set; }
        public string Code { get; set; }
        public string Description { get; set; }
        public string PhaseCode { get; set; }
        public string PhaseId { get; set; }
        public string PhaseDescription { get; set; }
        public string PhaseTaskListName { get; set; }

    }
}
