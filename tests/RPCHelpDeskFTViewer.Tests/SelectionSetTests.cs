using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using ObbeZa;
using Xunit;

namespace RPCHelpDeskFTViewer.Tests
{
    // The ordered set behind the grids' drag selection, read back as a formatter reads a stored one.
    public class SelectionSetTests
    {
        [Fact]
        public void Set_read_back_from_its_stored_form_lists_its_items()
        {
            // what HashSet<T>.GetObjectData stores
            var info = new SerializationInfo(typeof(HashSet<string>), new FormatterConverter());
            info.AddValue("Version", 2);
            info.AddValue("Comparer", EqualityComparer<string>.Default, typeof(IEqualityComparer<string>));
            info.AddValue("Capacity", 3);
            info.AddValue("Elements", new[] { "a.txt", "b.txt" }, typeof(string[]));
            var context = new StreamingContext(StreamingContextStates.All);

            var set = (PseudoOrderedHashSet<string>)Activator.CreateInstance(typeof(PseudoOrderedHashSet<string>), BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { info, context }, null);
            set.OnDeserialization(null);

            Assert.Equal(2, set.Count);
            Assert.Equal(new[] { "a.txt", "b.txt" }, set.OrderBy(item => item));
        }
    }
}
