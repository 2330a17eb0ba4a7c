/*
 * Checks TemplateInput validation: with the five text fields filled and RunOnCompletion empty it
 * is valid, and clearing Category alone makes it invalid with the shared message.
 */
using SolutionFactory.UI;
using Xunit;

namespace Tests
{
    public class SolutionFactoryTests
    {
        [Fact]
        public void TemplateInputNeedsTheFiveFieldsButNotRunOnCompletion()
        {
            TemplateInput input = new TemplateInput { Name = "Web", Description = "A site", Category = "CSharp", SubCategory = "Web", OutputDirectory = "/tmp/templates", RunOnCompletion = "" };
            Assert.True(input.IsValid());

            input.Category = "";
            Assert.False(input.IsValid());
            Assert.Equal("All fields are required", input.GetErrorMessage());
        }
    }
}
