/*
 * Holds one value of a template list in both text and integer form, together with its owning list
 * ID.
 */
namespace CollegeLiveApp
{
    public class TemplateListValueView : baseView
    {
        public int TemplateListValueID { get; set; }
        public int? TemplateListID { get; set; }
        public string TemplateListValue { get; set; }
        public int TemplateListValueInt { get; set; }

    }
}
