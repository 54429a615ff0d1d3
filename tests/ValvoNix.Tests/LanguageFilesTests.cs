using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace ValvoNix.Tests
{
    /// <summary>
    /// The start merges Strings.zh-CN.xaml or Strings.zh-TW.xaml over the English Strings.xaml.
    /// </summary>
    public class LanguageFilesTests
    {
        private static string[] Keys(string file)
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!Directory.Exists(Path.Combine(dir.FullName, "gartaVia"))) dir = dir.Parent;
            var path = Path.Combine(dir.FullName, "gartaVia", "src", "Resource", file);
            return XDocument.Load(path).Root.Elements()
                .Select(e => (string)e.Attribute(XName.Get("Key", "http://schemas.microsoft.com/winfx/2006/xaml"))).ToArray();
        }

        [Theory]
        [InlineData("Strings.zh-CN.xaml")]
        [InlineData("Strings.zh-TW.xaml")]
        public void EachLanguageFileHoldsEveryEnglishKey(string file)
        {
            Assert.Empty(Keys("Strings.xaml").Except(Keys(file)));
        }
    }
}
