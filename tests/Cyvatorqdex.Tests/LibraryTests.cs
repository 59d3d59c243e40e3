/*
 * Runs the library manager against a qdex server that serves a copied modules folder, so the test
 * can edit a module on disk. After signing in, the test lists the groups, checks sorting and
 * search, then takes one module through download, update and delete while recording its state
 * changes. The copied folder is removed once the server is disposed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Cyvator.qdex.Core;
using Cyvator.qdex.Core.Account;
using Cyvator.qdex.Core.Library;
using Xunit;

namespace Cyvatorqdex.Tests
{
    /// <summary>
    /// The library job through the app's library manager, against the backend stand-in serving a
    /// copy of its modules that the test can change.
    /// </summary>
    [Collection("Platform")]
    public class LibraryTests
    {
        /// <summary>
        /// ID of the module whose document sits in the first-order-response folder of the copy; its
        /// downloaded copy is stored under this ID in upper case.
        /// </summary>
        private static readonly Guid FirstOrderId = new Guid("295e2c4c-0a21-4d68-9946-1e0433e28cce");

        [Fact]
        public async Task ServerModulesAreListedDownloadedUpdatedAndDeleted()
        {
            var modules = HostSession.CopyServerModules();
            using (var server = QdexServerProcess.Start("--modules", modules))
            {
                QTestApp.Start(server);
                Assert.True(await QContext.AccountManager.Login(AccountTests.PasswordLogin("author@company.example", "author-password")));
                var library = QContext.LibraryManager;

                await library.UpdateDocumentsAsync();
                var groupNames = library.Groups.Select(g => g.Name).ToList();
                Assert.Contains("Welcome to qdex", groupNames);
                Assert.Contains("Public Learning Modules", groupNames);
                var course = library.Groups.Single(g => g.Name == "Control Basics Course");
                // Modules downloaded earlier stay in their groups beside the server's.
                var served = new[] { "A First-Order System", "Damping in Second-Order Systems" };
                library.SortLibraryGroups(QLibrarySortType.ReverseAlphabetical);
                // Intersect keeps the order of the course's list and drops the other modules, so
                // only the relative order of the two served titles is compared.
                Assert.Equal(served.Reverse(), library.GetModules(course).Select(m => m.Title).Intersect(served));
                library.SortLibraryGroups(QLibrarySortType.Alphabetical);
                Assert.Equal(served, library.GetModules(course).Select(m => m.Title).Intersect(served));
                // The search matches a module title and returns that module's group, holding only
                // the matching module.
                var found = library.SearchLibraryGroups("damping").Single();
                Assert.Equal(course.Id, found.Id);
                Assert.Equal("Damping in Second-Order Systems", library.GetModules(found).Single().Title);

                // The module cell follows a single download through the module's state changes.
                var module = library.ModuleMap[FirstOrderId];
                var states = new List<QLibraryState>();
                module.OnLibraryStateChanged += (sender, e) => states.Add(e.NewLibraryState);
                Assert.True(await library.DownloadDocumentAsync(module));
                // Exactly two events: Processing while the download runs, then Downloaded.
                Assert.Equal(new[] { QLibraryState.Processing, QLibraryState.Downloaded }, states);
                var installed = Path.Combine(library.FullDownloadedDocumentsPath, FirstOrderId.ToString().ToUpperInvariant(), "document.xml");
                Assert.True(File.Exists(installed));
                Assert.NotNull(library.LoadDocument(module));

                // Nothing has changed on the server yet, so no update is reported right after the
                // download.
                Assert.False(await library.IsUpdateAvailable(module));
                var changed = Path.Combine(modules, "first-order-response", "document.xml");
                File.WriteAllText(changed, File.ReadAllText(changed).Replace("63 percent", "63.2 percent"));
                // Both the text and the write time of the served file change, and the server
                // reports an update after that.
                File.SetLastWriteTimeUtc(changed, DateTime.UtcNow.AddMinutes(1));
                Assert.True(await library.IsUpdateAvailable(module));
                Assert.True(await library.UpdateDocumentAsync(module));
                // A successful update clears the module's update flag and rewrites the installed
                // document.
                Assert.False(module.IsUpdateAvailable);
                Assert.Contains("63.2 percent", File.ReadAllText(installed));

                Assert.True(await library.DeleteDocumentAsync(module));
                Assert.False(File.Exists(installed));
                // Deleting removes the installed file and makes the module downloadable again.
                Assert.Equal(QLibraryState.Downloadable, module.LibraryState);
                await QContext.AccountManager.Logout(QLogoutOption.CurrentSession, false);
            }
            // Deleted after the using block, once the server process no longer serves from the
            // folder.
            Directory.Delete(modules, true);
        }
    }
}
