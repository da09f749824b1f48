/*
 * Drives the in-game store on client worlds: opening it, switching categories, buying a product
 * while connected or offline, equipping owned items, and showing equipped items and emotes to
 * other players. Items are reached through their StoreItem components and private UI fields.
 * Purchases and equipment persist as JSON in the PlayerPrefs keys receipts and equipped, which
 * PlayWith seeds before a client plays. A second web server on its own free port sends clients to
 * a game server that never answers, so those clients stay offline.
 */
using System;
using System.Linq;
using GameWeb;
using Xunit;

namespace Tests
{
    /// <summary> The store: products from the web stand-in, purchases through the billing stand-in, equipment on players, emotes in chat bubbles. </summary>
    public class StoreTests : IDisposable
    {
        private readonly Game game = new Game();
        private readonly int offlinePort = World.FreePort();
        private readonly WebServer offline;

        public StoreTests()
        {
            // A matchmaker whose game server does not answer: the client stays offline, where it buys.
            offline = WebServer.Start(offlinePort, "127.0.0.1", World.FreePort());
        }

        public void Dispose()
        {
            game.Dispose();
            offline.Dispose();
        }

        private void OpenStore(World client)
        {
            client.Frame();
            client.Do("click StoreButton");
            // The product named Red appearing in the scene marks the store as having loaded its
            // products.
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "Red") != null, "products in the store");
        }

        private static dynamic Item(World client, string name)
        {
            // Each product object carries a StoreItem whose Owned flag and private buyUi, equipUi
            // and equippedUi objects show its state.
            return client.Call("UnityEngine.GameObject", "Find", name).GetComponent(client.Type("Assets.Scripts.Store.StoreItem"));
        }

        /// <summary>A client with that product bought and equipped in its saved equipment plays once connected (its play button then sends the receipts).</summary>
        private World PlayWith(string name, string equipped, string product)
        {
            var client = game.Client(game.WebPort);
            // Both prefs are written before the client connects, so its saved equipment and
            // receipt are in place when it plays.
            client.Call("UnityEngine.PlayerPrefs", "SetString", "equipped", "{\"strings\":" + equipped + "}");
            client.Call("UnityEngine.PlayerPrefs", "SetString", "receipts", "{\"mapping\":[{\"productId\":\"" + product + "\",\"receipt\":\"paid\"}]}");
            // The ChatOptions object appearing marks the client as connected.
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "ChatOptions") != null, "connected");
            game.Play(client, name, ownPrefs: true);
            return client;
        }

        [Fact]
        public void StoreListsTheCategoriesAndTheirProducts()
        {
            var client = game.Join("riley");
            OpenStore(client);
            var texts = new[] { "SidebarText: Skins", "SidebarText: Tags", "SidebarText: Emotes", "ItemName: Default", "ItemName: Red", "ItemName: Blue", "ItemPrice: $0.99" };
            game.RunUntil(() => texts.All(text => client.Ui().Contains(text)), "the skins listed");
            // Switching to the Tag category must replace the listing within one frame: VIP appears
            // and Red is gone.
            Assert.Equal("", client.Do("click Tag"));
            client.Frame();
            Assert.Contains("ItemName: VIP", client.Ui());
            Assert.DoesNotContain("ItemName: Red", client.Ui());
        }

        [Fact]
        public void BuyingFromAConnectedClientAnswersUnpaidThenItPlaysOnceConnectedAgain()
        {
            var client = game.Client(game.WebPort);
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "ChatOptions") != null, "connected");
            OpenStore(client);
            // The error count is sampled before buying, so the wait below looks for a new error
            // rather than an earlier one.
            int errors = client.Static("UnityEngine.Host.Records", "ErrorCount");
            Assert.Equal("", client.Do("click Red"));
            // It buys offline: the billing stand-in's unpaid answer is logged as an error (IAPStore.OnPurchaseFailed).
            game.RunUntil(() => client.Static("UnityEngine.Host.Records", "ErrorCount") > errors, "the unpaid answer");
            // An unpaid purchase leaves Red unowned, its buy button showing, and no skin_one
            // receipt saved.
            Assert.False(Item(client, "Red").Owned);
            Assert.True(World.Field(Item(client, "Red"), "buyUi").activeSelf);
            Assert.DoesNotContain("skin_one", client.Call("UnityEngine.PlayerPrefs", "GetString", "receipts"));
            // Once the store closes, the client must reach ChatOptions again and play normally.
            Assert.Equal("", client.Do("click CloseStoreButton"));
            game.RunUntil(() => client.Call("UnityEngine.GameObject", "Find", "ChatOptions") != null, "connected again");
            game.Play(client, "riley");
        }

        [Fact]
        public void ProductMarkedPaidBecomesOwnedAndCanBeEquipped()
        {
            var client = game.Client(offlinePort);
            OpenStore(client);
            // Marking skin_one paid, the product behind Red, makes the next purchase of Red
            // succeed.
            client.Call("UnityEngine.Purchasing.StandardPurchasingModule", "MarkPaid", "skin_one");
            client.Do("click Red");
            game.RunUntil(() => World.Field(Item(client, "Red"), "equipUi").activeSelf, "owned");
            Assert.Contains("skin_one", client.Call("UnityEngine.PlayerPrefs", "GetString", "receipts"));
            // A second click on an owned item equips it. Equipped holds three slots: a skin in the
            // first, a tag in the second and an emote pack in the third, as the other tests seed
            // them.
            client.Do("click Red");
            Assert.True(World.Field(Item(client, "Red"), "equippedUi").activeSelf);
            Assert.Equal("{\"strings\":[\"skin_one\",\"\",\"\"]}", client.Call("UnityEngine.PlayerPrefs", "GetString", "equipped"));
        }

        [Fact]
        public void EquippedItemAppearsOnThePlayerOnAnotherClientsScreen()
        {
            PlayWith("riley", "[\"\",\"tag_vip\",\"\"]", "tag_vip");
            var other = game.Join("sam");
            // Sam must see the VIP tag clone over riley, so equipment reaches other clients.
            game.RunUntil(() => other.Ui().Contains("TagVip(Clone): VIP"), "the tag over riley on sam's screen");
        }

        [Fact]
        public void EmoteShowsItsBubbleOverThePlayerOnEveryClient()
        {
            var riley = game.Join("riley");
            var sam = game.Join("sam");
            game.RunUntil(() => riley.Ui().Contains("Chat1Text: Hi!"), "default emotes on the chat options");
            Assert.Equal("", riley.Do("click Chat1"));
            game.RunUntil(() => riley.Ui().Contains("EmoteText: Hi!") && sam.Ui().Contains("EmoteText: Hi!"), "bubbles");
            var bubble = sam.Call("UnityEngine.GameObject", "Find", "Bubble(Clone)");
            // The bubble on sam's screen must belong to riley's player, not sam's local one.
            Assert.False(bubble.transform.root.GetComponent(sam.Type("UnityEngine.Networking.NetworkIdentity")).isLocalPlayer);
        }

        [Fact]
        public void EquippedEmotePackShowsItsSpriteSheetAndPrefabEmotesBorderedInThePlayersColour()
        {
            var riley = PlayWith("riley", "[\"\",\"\",\"emote_emoji\"]", "emote_emoji");
            game.RunUntil(() => riley.Ui().Contains("Chat1Text: Smile"), "the pack on the chat options");
            Func<string, dynamic> find = name => riley.Call("UnityEngine.GameObject", "Find", name);
            Func<dynamic> image = () => find("EmoteImage").GetComponent(riley.Type("UnityEngine.UI.Image"));
            riley.Do("click Chat1");
            game.RunUntil(() => find("EmoteImage") != null, "sprite");
            // A sprite pack shows an image instead of text: Chat1 gives the Smile sprite and no
            // EmoteText.
            Assert.Equal("Smile", image().sprite.name);
            Assert.Null(find("EmoteText"));
            game.Run(2);
            // After two more frames the border colour is compared as text with the colour
            // PlayerColours reports for the bubble's player.
            var border = find("Border").GetComponent(riley.Type("UnityEngine.UI.Image")).color;
            var colours = find("Bubble(Clone)").transform.root.GetComponent(riley.Type("Assets.Scripts.Effects.PlayerColours"));
            Assert.Equal(colours.GetPlayersColor().ToString(), border.ToString());
            riley.Do("click Chat2");
            // Chat2 must animate to its Laugh1 frame, and Chat3 must spawn a Heart prefab in place
            // of the image.
            game.RunUntil(() => image().sprite.name == "Laugh1", "animation");
            riley.Do("click Chat3");
            game.RunUntil(() => find("Heart(Clone)") != null, "prefab");
            Assert.Null(find("EmoteImage"));
        }
    }
}
