using System;
using System.Collections.Generic;
using System.Threading;
using Handelabra;
using Handelabra.SpiritIsland.View;
using Parse;
using UnityEngine;
using Xunit;

namespace Handelabra.SpiritIsland.Tests.View
{
    /// <summary>
    /// News items from Parse (its local store here), and the code kept for news links.
    /// </summary>
    [Collection("View")]
    public class NewsHelperTests
    {
        public NewsHelperTests(PersistentDataFolder folder)
        {
            folder.Clear();
        }

        private static void Update()
        {
            NewsHelper.UpdateNewsItems();
            Assert.True(SpinWait.SpinUntil(() => NewsHelper.LastUpdated != null, 5000));
        }

        private static void AddItem(string title, int weight, Dictionary<string, object> fields)
        {
            fields["title"] = title;
            fields["weight"] = weight;
            ParseStandIn.Add("NewsItem", fields);
        }

        /// <summary>
        /// An empty news list gives no item; then, of the items stored, an expired one and one for
        /// another store are refused, however heavy, and the one that fits is picked.
        /// </summary>
        [Fact]
        public void KeepsAndPicksFittingItem()
        {
            ParseStandIn.Clear();
            Update();
            Assert.Null(NewsHelper.DisplayNewsItem);

            AddItem("Expired", 100, new Dictionary<string, object> { { "endDate", DateTime.UtcNow.AddDays(-1) } });
            AddItem("Other store", 100, new Dictionary<string, object> { { "stores", new List<object> { "Other" } } });
            AddItem("Current", 1, new Dictionary<string, object>
            {
                { "minBuild", 1 },
                { "platforms", new List<object> { BuildInfo.Platform } },
                { "stores", new List<object> { BuildInfo.Store } },
                { "startDate", DateTime.UtcNow.AddDays(-1) },
                { "endDate", DateTime.UtcNow.AddDays(1) },
            });
            Update();
            Assert.Equal("Current", NewsHelper.DisplayNewsItem.Title);
        }

        /// <summary>
        /// The code put into news links is made once and kept in prefs, across a reload.
        /// </summary>
        [Fact]
        public void PersistentCodeSurvivesReload()
        {
            string code = NewsHelper.PersistentCode;
            PlayerPrefsX.Save();
            PlayerPrefsStandIn.Reload();
            Assert.Equal(code, NewsHelper.PersistentCode);
        }
    }
}
