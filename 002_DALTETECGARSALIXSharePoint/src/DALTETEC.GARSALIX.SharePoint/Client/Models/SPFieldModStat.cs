/*
 * Describes a list column of the ModStat type and, when built from XML, marks its Type as ModStat
 * while the base class reads the rest of the column definition.
 */
using System;
using System.Xml;

namespace DALTETEC.GARSALIX.SharePoint.Client.Models {
    public class SPFieldModStat : SPField, ISPFieldModStat {

        public SPFieldModStat() {
        }

        public SPFieldModStat(ISPList spList, XmlNode xmlField) : base(spList, xmlField) {
            base.Type = SPFieldType.ModStat;
        }

    }

}
