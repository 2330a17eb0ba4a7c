/*
 * Holds the five values that describe an exported template: name, startup file, project type,
 * subtype and description. They are set once in the constructor and exposed only through getters,
 * so an instance cannot change after creation.
 */
namespace SolutionFactory.Exporter
{
    public class TemplateParams
    {
        private readonly string _description;
        private readonly string _projectSubType;
        private readonly string _projectType;
        private readonly string _startupFileToExecute;
        private readonly string _templateName;
        /// <summary>
        /// Arguments are stored as given, with no null or empty checks. The parameter order differs
        /// from the property order, so callers must pass values in this order.
        /// </summary>
        public TemplateParams(string templateName, string startupFileToExecute, string projectType, string projectSubType, string description)
        {
            _templateName = templateName;
            _startupFileToExecute = startupFileToExecute;
            _projectType = projectType;
            _projectSubType = projectSubType;
            _description = description;
        }

        public string TemplateName
        {
            get { return _templateName; }
        }

        public string StartupFileToExecute
        {
            get { return _startupFileToExecute; }
        }

        public string ProjectType
        {
            get { return _projectType; }
        }

        public string ProjectSubType
        {
            get { return _projectSubType; }
        }

        public string Description
        {
            get { return _description; }
        }
    }
}
