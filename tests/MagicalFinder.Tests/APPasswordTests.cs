/*
 * Runs one known string through APPassword and back: Encode has to produce standard Base64, and
 * Decode has to return the original text.
 */
using MagicalFinderLib.Shared;
using Xunit;

namespace MagicalFinder.Tests
{
    public class APPasswordTests
    {
        [Fact]
        public void EncodeGivesBase64AndDecodeGivesItBack()
        {
            var ap = new APPassword();

            Assert.Equal("cGFzc3dvcmQ=", ap.Encode("password"));
            Assert.Equal("password", ap.Decode("cGFzc3dvcmQ="));
        }
    }
}
