using System;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using System.IO;

namespace ValraRen.Obvobex.ScheduleMonitor.DataModel.PlugIn
{
    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType = true, Namespace = "http://valraren.com/ObvobexJobViewer")]
    [System.Xml.Serialization.XmlRootAttribute(Namespace = "http://valraren.com/ObvobexJobViewer", IsNullable = false)]
    public class PlugIn
    {

        private Definition definitionField;

        private EnablePlugIn enableField;

        private DatabaseSelector databaseSelectorField;

        private Query queryField;

        /// <remarks/>
        public Definition Definition
        {
            get
            {
                return this.definitionField;
            }
            set
            {
                this.definitionField = value;
            }
        }

        /// <remarks/>
        public EnablePlugIn Enable
        {
            get
            {
                return this.enableField;
            }
            set
            {
                this.enableField = value;
            }
        }

        /// <remarks/>
        public DatabaseSelector DatabaseSelector
        {
            get
            {
                return this.databaseSelectorField;
            }
            set
            {
                this.databaseSelectorField = value;
            }
        }

        /// <remarks/>
        public Query Query
        {
            get
            {
                return this.queryField;
            }
            set
            {
                this.queryField = value;
            }
        }

        /// <summary>Load a plug-in from an XML file</summary>
        public static PlugIn CreateFromXmlFile(string XmlFilename)
        {
            if (string.IsNullOrWhiteSpace(XmlFilename))
            {
                throw new Exception("Empty filename provided");
            }
            bool exists;
            try
            {
                exists = File.Exists(XmlFilename);
            }
            catch (Exception)
            {
                exists = false;
            }
            if (!exists)
            {
                throw new Exception(string.Format("Cannot find file <{0}>", XmlFilename));
            }

            try
            {
                // XML Deserialization
                XmlSerializer ser = new XmlSerializer(typeof(PlugIn));
                using (StringReader reader = new StringReader(File.ReadAllText(XmlFilename)))
                {
                    return (PlugIn)ser.Deserialize(reader);
                }
            }
            catch (Exception ex)
            {
                    throw new Exception(string.Format("Plug-in file {0} is invalid: {1}", XmlFilename, ex.Message), ex);
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://valraren.com/ObvobexJobViewer")]
    public class Definition
    {

        private string nameField;

        private string iconField;

        private bool abortOnErrorField;

        private bool headerItemsField;

        public Definition()
        {
            this.abortOnErrorField = false;
            this.headerItemsField = true;
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Name
        {
            get
            {
                return this.nameField;
            }
            set
            {
                this.nameField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Icon
        {
            get
            {
                return this.iconField;
            }
            set
            {
                this.iconField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(false)]
        public bool AbortOnError
        {
            get
            {
                return this.abortOnErrorField;
            }
            set
            {
                this.abortOnErrorField = value;
            }
        }

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        [System.ComponentModel.DefaultValueAttribute(true)]
        public bool HeaderItems
        {
            get
            {
                return this.headerItemsField;
            }
            set
            {
                this.headerItemsField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://valraren.com/ObvobexJobViewer")]
    public class Query
    {

        private string sqlStatementField;

        /// <remarks/>
        public string SqlStatement
        {
            get
            {
                return this.sqlStatementField;
            }
            set
            {
                this.sqlStatementField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://valraren.com/ObvobexJobViewer")]
    public class DatabaseSelector
    {

        private IfReturnsAtLeastOneRow ifReturnsAtLeastOneRowField;

        /// <remarks/>
        public IfReturnsAtLeastOneRow IfReturnsAtLeastOneRow
        {
            get
            {
                return this.ifReturnsAtLeastOneRowField;
            }
            set
            {
                this.ifReturnsAtLeastOneRowField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://valraren.com/ObvobexJobViewer")]
    public class IfReturnsAtLeastOneRow
    {

        private string sqlQueryField;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SqlQuery
        {
            get
            {
                return this.sqlQueryField;
            }
            set
            {
                this.sqlQueryField = value;
            }
        }
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.6.1055.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace = "http://valraren.com/ObvobexJobViewer")]
    public class EnablePlugIn
    {

        private IfReturnsAtLeastOneRow ifReturnsAtLeastOneRowField;

        /// <remarks/>
        public IfReturnsAtLeastOneRow IfReturnsAtLeastOneRow
        {
            get
            {
                return this.ifReturnsAtLeastOneRowField;
            }
            set
            {
                this.ifReturnsAtLeastOneRowField = value;
            }
        }

    }
}
