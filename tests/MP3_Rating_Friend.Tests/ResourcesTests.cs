/*
 * Reads every public static property of the resources class except ResourceManager and Culture.
 * Each must be non-null, and there must be 55 of them, so an added or lost resource fails the
 * test.
 */
using System.Reflection;
using Xunit;

namespace MP3_Rating_Friend.Tests
{
    public class ResourcesTests
    {
        [Fact]
        public void everyResourceHasAValue()
        {
            int found = 0;
            foreach (PropertyInfo property in typeof(Properties.Resources).GetProperties(BindingFlags.Public | BindingFlags.Static))
            {
                if (property.Name != "ResourceManager" && property.Name != "Culture")
                {
                    Assert.True(property.GetValue(null) != null, property.Name);
                    found++;
                }
            }
            Assert.Equal(55, found);
        }
    }
}
