using Xunit;
namespace Coral.Tests { public class SmokeTests { [Fact] public void Runs() { Assert.True(true); } } }
