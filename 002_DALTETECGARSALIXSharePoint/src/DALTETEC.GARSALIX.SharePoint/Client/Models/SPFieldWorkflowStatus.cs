/*
 * Model for workflow-status fields. The XML constructor lets the base class parse the definition,
 * then sets Type to WorkflowStatus.
 */
namespace DALTETEC.GARSALIX.SharePoint.Client.Models
{
    using System;
    using System.Xml;

    public class SPFieldWorkflowStatus : SPField, ISPFieldWorkflowStatus
    {
        public SPFieldWorkflowStatus()
        {
        }

        public SPFieldWorkflowStatus(ISPList spList, XmlNode xmlField)
            : base(spList, xmlField)
        {
            Type = SPFieldType.WorkflowStatus;
        }
    }
}
