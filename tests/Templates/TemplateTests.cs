/*
 * Drives TemplateRepository against the backend as one signed-in user. One test creates, edits and
 * deletes a template in an existing category. Another creates a category whose name is matched
 * regardless of case. A third imports templates from an HTML file and has one row refused. The
 * last reads questionnaire templates and their viewer address. The first two tests delete what
 * they made, while imported templates stay on the backend.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using System.Xml.Linq;
using TordeNia.DataAccess.MessageTemplates;
using TordeNia.Tests.Hosts;
using Xunit;

namespace TordeNia.Tests.Templates
{
    [Collection(HostsCollection.Name)]
    public class TemplateTests
    {
        private readonly HostsFixture _hosts;

        public TemplateTests(HostsFixture hosts)
        {
            _hosts = hosts;
        }

        private async Task<TemplateRepository> SignInAsync()
        {
            var user = await _hosts.SignInAsync("a.carter", "Riverside-1");
            // Every test signs in as the same user, so templates and categories left by one test
            // can be seen by the others.
            return new TemplateRepository(_hosts.EndPoints, user, _hosts.ClientFactory, _hosts.LoggerFactory);
        }

        [Fact]
        public async Task ATemplateIsCreatedEditedAndDeletedInItsCategory()
        {
            var templates = await SignInAsync();
            // The category id is looked up by name rather than fixed, so the test follows whatever
            // id the backend gave Results.
            var results = (await templates.GetTemplatesAsync(false)).Templates.First(t => t.categoryName == "Results").categoryId;

            // The new id comes back as a string, hence int.Parse below. The nulls passed here are
            // given values later by the update: 501, a code, a term and a note.
            var created = await templates.CreateTemplateAsync("Repeat blood test", "Please book a repeat blood test.", "user", results, null, null, null, true, false, null);
            var id = int.Parse(created.Id);
            var listed = (await templates.GetTemplatesAsync(false)).Templates.Single(t => t.id == id);
            // Unlike create, update takes the template id before the category; 501 is read back as
            // pqTemplateId, the code string as code and the last argument as note.
            await templates.UpdateTemplateAsync("Repeat blood test", "Please book a repeat blood test in two weeks.", "user", id, results, 501, "1022441000000105", "Blood test requested", true, false, "fasting");
            var edited = (await templates.GetTemplateAsync(id)).Template;
            await templates.DeleteTemplateAsync(id);

            Assert.Equal("Results", listed.categoryName);
            Assert.Equal("Please book a repeat blood test in two weeks.", edited.body);
            Assert.Equal(501, edited.pqTemplateId);
            Assert.Equal("1022441000000105", edited.code);
            Assert.Equal("fasting", edited.note);
            Assert.DoesNotContain((await templates.GetTemplatesAsync(false)).Templates, t => t.id == id);
            // With the flag set to true, the templates below id 1000 in id order are two in
            // Appointments, then two in Results. The bound keeps out templates added by tests,
            // which the check relies on having ids of 1000 or more.
            Assert.Equal(
                new[] { "Appointments", "Appointments", "Results", "Results" },
                (await templates.GetTemplatesAsync(true)).Templates.Where(t => t.id < 1000).OrderBy(t => t.id).Select(t => t.categoryName));
        }

        [Fact]
        public async Task ACategoryIsCreatedOnceAndListedWithItsTemplates()
        {
            var templates = await SignInAsync();

            // Posting the same name in lower case returns the category already made, with the same
            // id, rather than adding a second one.
            var category = (await templates.PostTemplateCategoryAsync("Smoking cessation", "user")).TemplateCategory;
            var again = (await templates.PostTemplateCategoryAsync("smoking cessation", "user")).TemplateCategory;
            var created = await templates.CreateTemplateAsync("Stop smoking service", "Our stop smoking service can help.", "user", category.id, null, null, null, false, false, null);

            Assert.Equal(category.id, again.id);
            // Category listing is synchronous; with true the new category shows one template, and
            // with false the seeded Appointments category still shows two.
            var listed = templates.GetTemplatesCategories(true).TemplateCategories.Single(c => c.name == "Smoking cessation");
            Assert.Equal(1, listed.templateCount);
            Assert.Contains(templates.GetTemplatesCategories(false).TemplateCategories, c => c.name == "Appointments" && c.templateCount == 2);

            // as the template window does once a category's last template is deleted
            await templates.DeleteTemplateAsync(int.Parse(created.Id));
            await templates.DeleteTemplateCategoryAsync(category.id.ToString());
            Assert.DoesNotContain(templates.GetTemplatesCategories(true).TemplateCategories, c => c.id == category.id);
        }

        [Fact]
        public async Task TemplatesImportedFromAFileAreListedInTheirCategoriesAndADuplicateIsRefused()
        {
            var templates = await SignInAsync();

            // as the import window reads the file: an HTML table, a row per template of title, message (which may end in [[group:code|term]]) and category
            var requests = XDocument.Load(Path.Combine("Templates", "templates-import.html")).Descendants("tr")
                .Select(row => row.Elements("td").Select(cell => cell.Value).ToArray())
                .Select(cells => new ImportTemplateRequest { name = cells[0], body = cells[1], categoryName = cells[2], type = "user" })
                .ToList();
            // Each request carries a row's title, message and category with type user. The
            // response sorts them by name into Succeeded and Failed.
            var response = await templates.ImportTemplatesAsync(requests);

            Assert.Equal(new[] { "Malaria tablets", "Travel vaccines" }, response.Succeeded.Select(r => r.Name).OrderBy(n => n));
            // The refused row is the duplicate, so only the other two rows add templates.
            Assert.Equal("Normal result", Assert.Single(response.Failed).Name);
            // Both succeeded rows named the Travel clinic category, so exactly two templates are
            // listed there.
            var travel = (await templates.GetTemplatesAsync(false)).Templates.Where(t => t.categoryName == "Travel clinic").ToList();
            Assert.Equal(2, travel.Count);
            // The body is stored as the file's message with its [PATIENTNAME] placeholder
            // unchanged.
            Assert.Contains(travel, t => t.name == "Malaria tablets" && t.body == "Dear [PATIENTNAME], your malaria tablets are ready to collect from reception.");
        }

        [Fact]
        public async Task QuestionnaireTemplatesAndTheViewerComeFromTheBackend()
        {
            var templates = await SignInAsync();

            var questionnaires = await templates.GetPqTemplatesAsync(true);
            var viewer = await templates.GetPqViewerRootAsync();

            Assert.Equal(new[] { "Asthma review", "Blood pressure readings" }, questionnaires.Select(q => q.name).OrderBy(n => n));
            // The viewer root is the backend URL plus viewer/. A plain HttpClient then fetches a
            // questionnaire route and the questionnaires page under that root, showing that the
            // address answers with the questionnaire names.
            Assert.Equal(_hosts.Hosts.Backend.Url + "viewer/", viewer.PqViewerRootUrl);
            using var browser = new HttpClient();
            Assert.Contains("Asthma review", await browser.GetStringAsync(viewer.PqViewerRootUrl + "#/questionnaire/502?back=true&buttonPanel=false"));
            Assert.Contains("Blood pressure readings", await browser.GetStringAsync(viewer.PqViewerRootUrl + "questionnaires"));
        }
    }
}
