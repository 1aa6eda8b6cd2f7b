/*
 * Drives the plug-in through PluginHost with player status XML and checks what reaches the
 * loopback server. One status event is expected to give one JSON body listing the playing item and
 * the next postable one. Black-listed block types and items marked "BlackList" are skipped, and a
 * "NonTitle" mark blanks Artist and Title. A repeated event, or a new one whose playing item is
 * unchanged, posts nothing more. A disabled config or a null TargetUri posts nothing. Absence is
 * checked with a 1 s NextPost wait, and presence with the default 10 s wait.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using Xunit;
using static ViDiGoIntegrationBL.Tests.PluginHost;

namespace ViDiGoIntegrationBL.Tests
{
	public class BroadcastTests
	{
		[Fact]
		public void PostsNowPlayingAndNextItem()
		{
			using (var host = new PluginHost())
			{
				// Item 2 runs 2 * 61000 = 122000 ms, which gives Duration 00:02:02. Its RollIn of
				// 8820 samples at 44100 Hz is 0.2 s, which gives MsStartOffset 200. Item 3 has
				// block type 0x2 and so is expected as News. Name comes from the file name
				// Song3_(ABCD1233).mp3 and Title from FONO Name. The played item 1 and the later
				// item 4 are not expected.
				host.Send(Status(Elem(1, "played"), Elem(2, "playing"), Elem(3, "", 0x2), Elem(4, "")));

				var expected = JObject.Parse(@"{'BroadcastItem': [
					{'Name': 'Song2', 'Artist': 'Artist 2', 'Title': 'Title 2', 'Duration': '00:02:02', 'MsStartOffset': '200', 'Type': 'Music', 'Category': 'Pop'},
					{'Name': 'Song3', 'Artist': 'Artist 3', 'Title': 'Title 3', 'Duration': '00:03:03', 'MsStartOffset': '300', 'Type': 'News', 'Category': 'Pop'}]}");
				Assert.Equal(expected.ToString(), JObject.Parse(host.NextPost()).ToString());
			}
		}

		[Fact]
		public void BlackListedItemsAreNotPostedAndNonTitleHidesArtistAndTitle()
		{
			// 0x1 is the Commercial block type.
			using (var host = new PluginHost(c => c.BlackListTypes = 0x1))
			{
				// The playing item is a commercial and the second is marked "BlackList"; the 683
				// check shows neither of these first two events posts.
				host.Send(Status(Elem(1, "playing", 0x1), Elem(2, "")));
				host.Send(Status(Elem(2, "playing", 0x10, "BlackList"), Elem(3, "")));
				// The next items 4 (commercial) and 5 ("BlackList") are passed over, so item 6 is
				// expected second, with its artist and title emptied by "NonTitle".
				host.Send(Status(Elem(3, "playing"), Elem(4, "", 0x1), Elem(5, "", 0x10, "BlackList"), Elem(6, "", 0x10, "NonTitle")));

				JToken[] items = JObject.Parse(host.NextPost())["BroadcastItem"].ToArray();
				Assert.Equal(new[] {"Song3", "Song6"}, items.Select(x => (string)x["Name"]));
				Assert.Equal("Artist 3", (string)items[0]["Artist"]);
				Assert.Equal("", (string)items[1]["Artist"]);
				Assert.Equal("", (string)items[1]["Title"]);
				Assert.Null(host.NextPost(1000));
			}
		}

		[Fact]
		public void SameEventTwiceOrTheSamePlayingItemPostsOnce()
		{
			using (var host = new PluginHost())
			{
				host.Send(Status(Elem(1, "playing"), Elem(2, "")));
				host.Send(Status(Elem(1, "playing"), Elem(2, "")));
				// Only the next item differs here, yet no second post is expected.
				host.Send(Status(Elem(1, "playing"), Elem(3, "")));

				Assert.NotNull(host.NextPost());
				Assert.Null(host.NextPost(1000));
			}
		}

		[Fact]
		public void NothingIsPostedWhileDisabledOrWithoutTargetUri()
		{
			using (var host = new PluginHost(c => c.IsEnabled = false))
			{
				host.Send(Status(Elem(1, "playing"), Elem(2, "")));
				Assert.Null(host.NextPost(1000));
			}

			using (var host = new PluginHost(c => c.TargetUri = null))
			{
				host.Send(Status(Elem(1, "playing"), Elem(2, "")));
				Assert.Null(host.NextPost(1000));
			}
		}
	}
}
