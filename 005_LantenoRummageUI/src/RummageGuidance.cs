using System.Xml.Serialization;

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
[System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
public partial class RummageGuidance
{
    
    private RummageGuidanceGuidanceItem[] guidanceItemsField;
    
    [System.Xml.Serialization.XmlArrayItemAttribute("GuidanceItem", IsNullable=false)]
    public RummageGuidanceGuidanceItem[] GuidanceItems
    {
        get
        {
            return this.guidanceItemsField;
        }
        set
        {
            this.guidanceItemsField = value;
        }
    }
}

[System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "4.0.30319.17929")]
[System.SerializableAttribute()]
[System.Diagnostics.DebuggerStepThroughAttribute()]
[System.ComponentModel.DesignerCategoryAttribute("code")]
[System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
public partial class RummageGuidanceGuidanceItem
{
    private string itemNameField;

    private bool displayedField;

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public string ItemName
    {
        get
        {
            return this.itemNameField;
        }
        set
        {
            this.itemNameField = value;
        }
    }

    [System.Xml.Serialization.XmlAttributeAttribute()]
    public bool Displayed
    {
        get
        {
            return this.displayedField;
        }
        set
        {
            this.displayedField = value;
        }
    }
}
