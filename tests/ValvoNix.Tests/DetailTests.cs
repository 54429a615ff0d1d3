using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using gartaVia.Framework.Markdown;
using gartaVia.Models;
using gartaVia.Properties;
using gartaVia.Util;
using gartaVia.Util.Provider;
using gartaVia.ViewModels;
using Xunit;
using static gartaVia.Resource.Constants;

namespace ValvoNix.Tests
{
    public class MarkdownTableTests
    {
        private const string Table = "| Name | **Qty** | Note |\n| --- | :---: | ---: |\n| a\\|b | 2 | [site](http://x.test) |\n| ==hi== | <u>u</u><br>~~s~~ | `c*d` |";

        [Fact]
        public void ATableBetweenLinesIsReadIntoRowsCellsAlignmentsAndMarks()
        {
            var document = MarkdownSemanticConverter.Parse("intro\n" + Table + "\noutro");

            Assert.Equal(new[] { MarkdownBlockKind.Paragraph, MarkdownBlockKind.Table, MarkdownBlockKind.Paragraph },
                document.Blocks.Select(block => block.Kind));
            var rows = document.Blocks[1].TableRows;
            Assert.Equal(3, rows.Count);
            Assert.Equal(new[] { MarkdownTableAlignment.Left, MarkdownTableAlignment.Center, MarkdownTableAlignment.Right },
                rows[2].Cells.Select(cell => cell.Alignment));
            Assert.Equal("a|b", rows[1].Cells[0].Inlines.Single().Text);
            var link = rows[1].Cells[2].Inlines.Single();
            Assert.Equal("site", link.Text);
            Assert.Equal("http://x.test", link.Marks.Single(mark => mark.Kind == MarkdownMarkKind.Link).Url);
            var styled = rows[2].Cells[1].Inlines;
            Assert.Equal("u\ns", string.Concat(styled.Select(inline => inline.Text)));
            Assert.Equal(MarkdownMarkKind.Underline, styled[0].Marks.Single().Kind);
            Assert.Equal(MarkdownMarkKind.Strikethrough, styled.Last().Marks.Single().Kind);
            Assert.Equal("c*d", rows[2].Cells[2].Inlines.Single().Text);
            Assert.Equal(MarkdownMarkKind.Code, rows[2].Cells[2].Inlines.Single().Marks.Single().Kind);
        }

        [Fact]
        public void ATableIsWrittenBackAsItWasRead()
        {
            var markdown = "intro\n" + Table + "\noutro";
            Assert.Equal(markdown, MarkdownSemanticConverter.Serialize(MarkdownSemanticConverter.Parse(markdown), MarkdownSerializeMode.Standard));
        }

        [Fact]
        public void ShortRowsArePaddedAndLongRowsCutToTheHeader()
        {
            var table = MarkdownSemanticConverter.Parse("| a | b |\n|---|---|\n| 1 |\n| 1 | 2 | 3 |").Blocks.Single();

            Assert.All(table.TableRows, row => Assert.Equal(2, row.Cells.Count));
            Assert.Empty(table.TableRows[1].Cells[1].Inlines);
            Assert.Equal("| a | b |\n| --- | --- |\n| 1 |  |\n| 1 | 2 |",
                MarkdownSemanticConverter.Serialize(new MarkdownSemanticDocument { Blocks = { table } }, MarkdownSerializeMode.Standard));
        }

        [Fact]
        public void LinesWithoutADelimiterRowAreNoTable()
        {
            var document = MarkdownSemanticConverter.Parse("| a | b |\n| c | d |\n| a | b |\n| --- |");
            Assert.Equal(MarkdownBlockKind.Paragraph, document.Blocks.Single().Kind);
        }

        [Fact]
        public void UnclosedMarksStayTextAndMarkedTextIsEscaped()
        {
            var inlines = MarkdownSemanticConverter.ParseInlines("**open and [x](y ~~z");
            Assert.Equal("**open and [x](y ~~z", inlines.Single().Text);
            Assert.Empty(inlines.Single().Marks);

            var cell = new MarkdownTableCell();
            cell.Inlines.Add(new MarkdownInlineNode { Text = "2*3 = 6 == x" });
            var bold = new MarkdownInlineNode { Text = "b" };
            bold.Marks.Add(new MarkdownMark { Kind = MarkdownMarkKind.Strong });
            bold.Marks.Add(new MarkdownMark { Kind = MarkdownMarkKind.Highlight, Color = "red" });
            cell.Inlines.Add(bold);
            var text = MarkdownSemanticConverter.SerializeInlineContent(cell.Inlines, MarkdownSerializeMode.Standard);
            Assert.Equal("2\\*3 = 6 \\=\\= x<mark color=\"red\">**b**</mark>", text);
            var back = MarkdownSemanticConverter.ParseInlines(text);
            Assert.Equal("2*3 = 6 == x", back[0].Text);
            Assert.Equal("red", back[1].Marks.Single(mark => mark.Kind == MarkdownMarkKind.Highlight).Color);
            Assert.Contains(back[1].Marks, mark => mark.Kind == MarkdownMarkKind.Strong);
        }
    }

    public class ChecklistRuleTests
    {
        [Fact]
        public void ListLinesBecomeItemsAndTheOtherLinesTheDescription()
        {
            var extra = ChecklistUtils.Text2Items("Shopping\r\n- [ ] milk\n* [x] eggs\n2. bread\nfrom the corner shop");

            Assert.Equal("Shopping\nfrom the corner shop", extra.Description);
            Assert.Equal(new[] { "milk", "eggs", "bread" }, extra.ChecklistItems.Select(item => item.Title));
            Assert.Equal(new[] { false, true, false }, extra.ChecklistItems.Select(item => item.Completed));
        }

        [Fact]
        public void WithoutListLinesEachNonBlankLineIsAnItem()
        {
            var extra = ChecklistUtils.Text2Items("one\n\n  two  \n");

            Assert.Equal("", extra.Description);
            Assert.Equal(new[] { "one", "two" }, extra.ChecklistItems.Select(item => item.Title));
        }

        [Fact]
        public void ItemsAreBuiltInOrderAndWrittenBackToTheSameText()
        {
            var extra = ChecklistUtils.Text2Items("Trip\n- [ ] tickets\n- [x] bags");
            var items = ChecklistUtils.BuildChecklist(7, "task-1", extra.ChecklistItems);

            Assert.Equal(2, items.Select(item => item.id).Distinct().Count());
            Assert.All(items, item => Assert.Equal(("task-1", 7), (item.TaskServerId, item.TaskId)));
            Assert.True(items[0].sortOrder < items[1].sortOrder);
            Assert.Equal(new[] { 0, 1 }, items.Select(item => item.status));
            Assert.Equal("Trip\n- [ ] tickets\n- [x] bags", ChecklistUtils.ToText(extra.Description, items.AsEnumerable().Reverse()));
        }
    }

    public class AttachmentRuleTests
    {
        [Theory]
        [InlineData("Photo.JPG", AttachmentKind.IMAGE)]
        [InlineData("c:\\docs\\report.pdf", AttachmentKind.PDF)]
        [InlineData("sheet.xlsx", AttachmentKind.XLS)]
        [InlineData("setup.exe", AttachmentKind.OTHER)]
        [InlineData("no-extension", AttachmentKind.OTHER)]
        public void AFileIsAttachableByItsExtension(string fileName, AttachmentKind kind)
        {
            Assert.Equal(kind, AttachmentProvider.GetFileType(fileName));
        }

        [Fact]
        public void TheListLeavesOutDeletedAttachmentsAndShowsTheOldestFirstWithItsButtons()
        {
            var local = Path.GetTempFileName();
            try
            {
                var provider = new AttachmentProvider("t", "p", new[]
                {
                    new AttachmentModel { id = "new", fileType = "PDF", createdTime = new DateTime(2024, 3, 2), sync_status = "2" },
                    new AttachmentModel { id = "gone", createdTime = new DateTime(2024, 1, 1), deleted = 1 },
                    new AttachmentModel { id = "old", fileType = "IMAGE", localPath = local, createdTime = new DateTime(2024, 3, 1), sync_status = "0" }
                });
                provider.Sort();

                Assert.Equal(new[] { "old", "new" }, provider.DisplayAttachmentList.Select(a => a.id));
                var old = provider.DisplayAttachmentList[0];
                Assert.Equal(("Collapsed", "Visible", "Visible"), (old.DownloadVisibility, old.UploadVisibility, old.SaveVisibility));
                var remote = provider.DisplayAttachmentList[1];
                Assert.Equal(("Visible", "Collapsed", "Collapsed"), (remote.DownloadVisibility, remote.UploadVisibility, remote.SaveVisibility));
            }
            finally
            {
                File.Delete(local);
            }
        }
    }

    [Collection(LocalServerCollection.Name)]
    public class DetailServerTests
    {
        public DetailServerTests(LocalServerFixture server)
        {
        }

        private static async Task SignIn(string code)
        {
            Settings.Default.LoginUserAuth = (await Communicator.ThirdSignon("login_Weibo", code: code)).token;
        }

        [Fact]
        public async Task ACommentSentIsAmongTheTasksCommentsOnTheServer()
        {
            await SignIn("detail-comments");
            var comment = new CommentModel { id = "c1", title = "looks good", userName = "me", isMySelf = true };

            Assert.True(await Communicator.AddComment("p", "t1", comment));
            var comments = await Communicator.GetComments("p", "t1");

            Assert.Equal("looks good", comments.Single().title);
            Assert.Empty(await Communicator.GetComments("p", "t2"));
        }

        [Fact]
        public async Task AnAttachmentsFileComesBackAsItWasSentAndOnlyToItsAccount()
        {
            await SignIn("detail-files");
            var source = Path.GetTempFileName();
            var target = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(source, new byte[] { 1, 2, 3, 250 });
                var url = Communicator.GetAttachmentUrl("p", "t", "a1");
#pragma warning disable SYSLIB0014
                using (var client = new WebClient())
                {
                    Communicator.Authorize(client);
                    await client.UploadFileTaskAsync(url, "POST", source);
                }
                using (var client = new WebClient())
                {
                    Communicator.Authorize(client);
                    await client.DownloadFileTaskAsync(url, target);
                }
                Assert.Equal(File.ReadAllBytes(source), File.ReadAllBytes(target));

                await SignIn("detail-files-other");
                using (var client = new WebClient())
                {
                    Communicator.Authorize(client);
                    var error = await Assert.ThrowsAsync<WebException>(() => client.DownloadDataTaskAsync(url));
                    Assert.Equal(HttpStatusCode.NotFound, ((HttpWebResponse)error.Response).StatusCode);
                }
#pragma warning restore SYSLIB0014
            }
            finally
            {
                File.Delete(source);
                File.Delete(target);
            }
        }
    }
}
