using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using Xunit;

namespace GARRETRA.Pdf.Generator.Tests
{
    public class WinHostResourceTests
    {
        /// <summary>
        /// ImageLoader indexes the keys of the "&lt;assembly name&gt;.g" resources and falls back to
        /// the small missing icon; VisualListBox needs the dictionary merged by the program.
        /// </summary>
        [Fact]
        public void AssemblyHoldsTheImagesAndDictionaryItLoads()
        {
            Assembly winHost = typeof(WinHost.CSharp.DoubleUtil).Assembly;
            var manager = new ResourceManager(winHost.GetName().Name + ".g", winHost);
            using (ResourceSet resources = manager.GetResourceSet(CultureInfo.InvariantCulture, true, true))
            {
                string[] keys = resources.Cast<DictionaryEntry>().Select(e => (string)e.Key).ToArray();
                Assert.Contains("images/small/missingicon.png", keys);
                Assert.Contains("images/large/winquestionicon.png", keys);
                Assert.Contains("visuallistboxresources.baml", keys);
            }
        }
    }
}
