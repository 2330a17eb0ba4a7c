#:project SolutionFactory.csproj
// Runs a template form's input through the library, as the form's caller would.
// Usage: dotnet run 002_SolutionFactory/Example.cs -- <name> <description> <category> <subcategory> <output directory> [run on completion]
using System;
using SolutionFactory.Exporter;
using SolutionFactory.Services;
using SolutionFactory.UI;

TemplateInput input = new TemplateInput
{
    Name = args[0],
    Description = args[1],
    Category = args[2],
    SubCategory = args[3],
    OutputDirectory = args[4],
    RunOnCompletion = args.Length > 5 ? args[5] : ""
};
if (!input.IsValid())
{
    Console.WriteLine(input.GetErrorMessage());
    return 1;
}
TemplateParams parameters = new TemplateParams(input.Name, input.RunOnCompletion, input.Category, input.SubCategory, input.Description);
Console.WriteLine("Template name: " + parameters.TemplateName);
Console.WriteLine("Startup file to execute: " + parameters.StartupFileToExecute);
Console.WriteLine("Project type: " + parameters.ProjectType);
Console.WriteLine("Project subtype: " + parameters.ProjectSubType);
Console.WriteLine("Description: " + parameters.Description);
Console.WriteLine("Export path: " + input.OutputDirectory.Combine(parameters.TemplateName));
return 0;
