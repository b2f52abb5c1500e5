using System;
using System.Collections;
using System.Drawing;
using System.Globalization;
using System.Reflection;
using System.Resources;
using weldeMex;
using Xunit;

namespace weldeMex.Tests
{
    public class StartTests
    {
        [Fact]
        public void ImageListAndEveryFormResourceLoad()
        {
            Assert.Equal(30, Images.ImageList.Images.Count);
            Assembly asm = typeof(Images).Assembly;
            int images = 0;
            foreach (string name in asm.GetManifestResourceNames())
            {
                string baseName = name.Substring(0, name.Length - ".resources".Length);
                ResourceSet set = new ResourceManager(baseName, asm).GetResourceSet(CultureInfo.InvariantCulture, true, false);
                foreach (DictionaryEntry e in set)
                {
                    Assert.True(e.Value is Bitmap || e.Value is Icon, name + ": " + e.Key);
                    images++;
                }
            }
            // 102 in Properties.Resources, 18 in the 14 forms' .resx
            Assert.Equal(120, images);
        }
    }
}
