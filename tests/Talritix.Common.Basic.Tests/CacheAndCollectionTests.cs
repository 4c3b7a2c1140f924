/*
 * Covers the XML and JSON file caches, which keep entries under "_simple_cache" in the temp folder
 * and expire them by file age, and checks that SafeObservableCollection relays item property
 * changes only while an item is in it. Age backdates a cache file by ten minutes, so a five-minute
 * limit misses while a fifteen-minute one still hits.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using Xunit;

namespace Talritix.Common.Basic.Tests
{
    public class CacheAndCollectionTests
    {
        public class Entry
        {
            public string Name { get; set; }
            public List<Entry> Links { get; set; } = new List<Entry>();
        }

        static void Age(string key, string ext) =>
            File.SetLastWriteTime(Path.Combine(Path.GetTempPath(), "_simple_cache", key + ext), DateTime.Now.AddMinutes(-10));

        [Fact]
        public void SimpleFileCache_PutGetExpiryAndMiss()
        {
            // A new key each run keeps cache files from earlier runs out of the way.
            var key = "t" + Guid.NewGuid().ToString("N");
            SimpleFileCache.Put(key, new Entry { Name = "one" });
            Assert.Equal("one", SimpleFileCache.Get<Entry>(key, 5).Name);
            Age(key, ".xml");
            Assert.Null(SimpleFileCache.Get<Entry>(key, 5));
            Assert.Equal("one", SimpleFileCache.Get<Entry>(key, 15).Name);
            Assert.Null(SimpleFileCache.Get<Entry>(key + "x", 5));
        }

        [Fact]
        public void SimpleFileCacheJson_KeepsSharedReferences()
        {
            var key = "t" + Guid.NewGuid().ToString("N");
            var shared = new Entry { Name = "shared" };
            // The graph has a cycle and a shared node: root links to shared twice and shared links
            // back to root. The JSON cache must keep that object identity.
            var root = new Entry { Name = "root", Links = { shared, shared } };
            shared.Links.Add(root);
            SimpleFileCacheJson.Put(key, root);

            var back = SimpleFileCacheJson.Get<Entry>(key, 5);
            Assert.Same(back.Links[0], back.Links[1]);
            Assert.Same(back, back.Links[0].Links[0]);
            Age(key, ".json");
            Assert.Null(SimpleFileCacheJson.Get<Entry>(key, 5));
            Assert.Null(SimpleFileCacheJson.Get<Entry>(key + "x", 5));
        }

        sealed class Item : INotifyPropertyChanged
        {
            public event PropertyChangedEventHandler PropertyChanged;
            public void Touch(string name) => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        [Fact]
        public void SafeObservableCollection_RelaysUntilItemsLeave()
        {
            Item a = new Item(), b = new Item(), c = new Item(), d = new Item();
            var seen = new List<string>();
            // Removing a and replacing b with d stop both from relaying, so only a1, b1, d1 and c1
            // arrive. Clear then detaches d, and after Dispose the added a relays nothing and the
            // collection is empty.
            var coll = new SafeObservableCollection<Item>(new[] { a, b, c });
            coll.ItemPropertyChanged += (s, e) => seen.Add(e.PropertyName);

            a.Touch("a1"); b.Touch("b1");
            coll.Remove(a);
            coll[0] = d;
            a.Touch("a2"); b.Touch("b2"); d.Touch("d1"); c.Touch("c1");
            Assert.Equal(new[] { "a1", "b1", "d1", "c1" }, seen);

            coll.Clear();
            d.Touch("d2");
            coll.Add(a);
            coll.Dispose();
            a.Touch("a3");
            Assert.Equal(new[] { "a1", "b1", "d1", "c1" }, seen);
            Assert.Empty(coll);
        }
    }
}
