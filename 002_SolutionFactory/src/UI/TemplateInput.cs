/*
 * Holds the form values for a new template and checks that its required text fields are filled in.
 */
namespace SolutionFactory.UI
{
    public class TemplateInput
    {
        public string Description { get; set; }

        public string Name { get; set; }

        public string Category { get; set; }

        public string SubCategory { get; set; }

        public string OutputDirectory { get; set; }

        public string RunOnCompletion { get; set; }

        public bool IncludeParentDirectory { get; set; }

        /// <summary>
        /// Requires a nonzero length for five text fields but does not check RunOnCompletion or
        /// IncludeParentDirectory. A null field throws instead of returning false.
        /// </summary>
        public bool IsValid()
        {
            return Name.Length > 0
                && Description.Length > 0
                && Category.Length > 0
                && SubCategory.Length > 0
                && OutputDirectory.Length > 0;
        }

        public string GetErrorMessage()
        {
            return "All fields are required";
        }
    }
}
