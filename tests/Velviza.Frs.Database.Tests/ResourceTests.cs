/*
 * Checks that resource texts reach callers as exception messages, here from a zero range in
 * PlotPosition, and that ResourceFetcher gives the application's base directory as the executing
 * path.
 */
using System;
using Velviza.Frs.Database.Data;
using Velviza.Frs.Database.Exceptions;
using Xunit;

namespace Velviza.Frs.Database.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void ResourceMessageReachesTheCaller()
        {
            var ex = Assert.Throws<PlotPositionException>(() => new PlotPosition(0, 1));
            Assert.Equal("This number must be greater than zero.", ex.Message);
        }

        [Fact]
        public void ExecutingPathIsTheLibrarysFolder()
        {
            Assert.Equal(AppContext.BaseDirectory, ResourceFetcher.GetCurrentExecutingPath());
        }
    }
}
