// The store (products, purchases, equipment on players, emotes and chat) in the prefabs and scenes.
// The products are those the web server lists (stubs/GameWeb); each one's bundle holds its definition.
using System.Collections.Generic;
using Assets.Scripts.Animation;
using Assets.Scripts.Bundles;
using Assets.Scripts.Player.Control;
using Assets.Scripts.PlayerRelated.Equipment;
using Assets.Scripts.PlayerRelated.Equipment.Colour;
using Assets.Scripts.Purchasing;
using Assets.Scripts.SceneElements;
using Assets.Scripts.Store;
using Assets.Scripts.UITools;
using Assets.Scripts.Utilities;
using Assets.Scripts.Vallelio;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// Player must run before Server and Client, because it fills the two static fields that they
    /// read. Until it runs, categories is null and products is empty.
    /// </summary>
    public static class Store
    {
        /// <summary>
        /// One ProductCategories asset is built in Player and handed by reference to the player's
        /// equipment manager, the IAP server, the client equipment, the data loader and the store
        /// manager, so they all hold the same three categories.
        /// </summary>
        private static ProductCategories categories;
        /// <summary>
        /// Each Player call clears and refills the list, so a second call does not duplicate
        /// entries; Client registers each entry as a bundle under its name.
        /// </summary>
        private static readonly List<ObvitecProductDefinition> products = new List<ObvitecProductDefinition>();

        /// <summary>
        /// Builds three categories, six store products and the player's equipment, emote and chat
        /// components. Only the skin category has a default prefab, a white skin; tags and emotes
        /// have none.
        /// </summary>
        public static void Player(Prefabs assets, GameObject player)
        {
            var skin = Category("Skin", "Skins", Color.red, Engine.Prefab(() => Skin("DefaultSkin", Color.white)));
            var tag = Category("Tag", "Tags", new Color(0f, 1f, 0f, 1f), null);
            var emote = Category("Emote", "Emotes", new Color(0f, 0f, 1f, 1f), null);
            categories = ScriptableObject.CreateInstance<ProductCategories>();
            Engine.Set(categories, "categories", new List<ProductCategory> { skin, tag, emote });
            // One bubble prefab is shared by both emote products and by the default emotes below.
            var bubble = Engine.Prefab(Bubble);
            products.Clear();
            // Each product's name is its id, so the products register as bundles named skin_one,
            // skin_two, tag_mvp, tag_vip, emote_emoji and emote_emoticons. Each icon is a 1×1
            // sprite of the same name.
            products.Add(Prefab("skin_one", "Red", Engine.Prefab(() => Skin("SkinRed", Color.red))));
            products.Add(Prefab("skin_two", "Blue", Engine.Prefab(() => Skin("SkinBlue", new Color(0f, 0f, 1f, 1f)))));
            // Tag products use a label GameObject as their prefab, and the label is created with
            // no parent.
            products.Add(Prefab("tag_mvp", "MVP", Ui.Label(null, "TagMvp", "MVP").gameObject));
            products.Add(Prefab("tag_vip", "VIP", Ui.Label(null, "TagVip", "VIP").gameObject));
            // These three frames become the sprite sheet of the Laugh emote only.
            var sheet = new[] { Sprite("Laugh0"), Sprite("Laugh1"), Sprite("Laugh2") };
            var heart = Ui.Add<Image>(null, "Heart").gameObject;
            // The four emoji cover the four ways an Emote can be filled: a single sprite, a sprite
            // sheet, a prefab, or text alone with every other field left null.
            products.Add(Emotes("emote_emoji", "Emoji", bubble, Emote("Smile", Sprite("Smile")), Emote("Laugh", sheet: sheet), Emote("Love", prefab: heart), Emote("Wow")));
            // These emotes are text only; the text is their whole content.
            products.Add(Emotes("emote_emoticons", "Emoticons", bubble, Emote(":)"), Emote(":("), Emote(":D"), Emote(";)")));

            // The equipment manager gets the same categories instance that Server and Client hand
            // on.
            Engine.Set(player.AddComponent<PlayerEquipmentManager>(), "categories", categories);
            // Two PlayerPrefabEquipment components sit on the player, one per category. The skin
            // one parents its prefab under the child named Body, which transform.Find looks up
            // among the player's direct children.
            var skinEquipment = player.AddComponent<PlayerPrefabEquipment>();
            Engine.Set(skinEquipment, "category", skin);
            Engine.Set(skinEquipment, "parentTransform", player.transform.Find("Body"));
            var tagEquipment = player.AddComponent<PlayerPrefabEquipment>();
            Engine.Set(tagEquipment, "category", tag);
            // The tag prefab goes under a new TagSlot panel made under the player.
            Engine.Set(tagEquipment, "parentTransform", Ui.Panel(player.transform, "TagSlot", true).transform);
            var emotes = player.AddComponent<PlayerEmoteManager>();
            Engine.Set(emotes, "category", emote);
            // The default emotes are an EmoteDefinition built like the products but never added to
            // products, so Client registers no bundle for them.
            Engine.Set(emotes, "defaultEmotes", Emotes("DefaultEmotes", "Default", bubble, Emote("Hi!"), Emote("GG"), Emote("Oops"), Emote("Nice!")));
            var chat = player.AddComponent<PlayerChat>();
            // This reference name matches the ChatOptions element that ClientGame registers on the
            // HUD.
            Engine.Set(chat, "chatOptions", assets.Reference("ChatOptions"));
            Engine.Set(chat, "bubbleParent", Ui.Panel(player.transform, "ChatCanvas", true).transform);
            Engine.Set(chat, "bubbleTime", 3f);
        }

        public static void Server(Settings settings)
        {
            // The server's IAPServer gets the categories built in Player; if Player has not run,
            // it gets null.
            Engine.Set(new GameObject("IAPServer").AddComponent<IAPServer>(), "categories", categories);
        }

        public static void Client(Settings settings, Transform canvas)
        {
            // Each product is registered under product.name, which Definition set to the product
            // id.
            foreach (var product in products) Content.AddBundle(product.name, product);
            // Under the canvas, which the store keeps across scene loads.
            var scripts = new GameObject("Store");
            // Passing false to SetParent keeps the object's local values rather than its world
            // position.
            scripts.transform.SetParent(canvas, false);
            var equipment = scripts.AddComponent<Equipment>();
            Engine.Set(equipment, "equippedKey", "equipped");
            Engine.Set(equipment, "receiptKey", "receipts");
            Engine.Set(equipment, "categories", categories);
            // The IAP store is handed the Equipment component above, and the loader below is
            // handed this store, so all three live on the one Store GameObject.
            var iap = scripts.AddComponent<IAPStore>();
            Engine.Set(iap, "playButtonRef", Scenes.Assets.Reference("PlayButton"));
            Engine.Set(iap, "equipment", equipment);
            var loader = scripts.AddComponent<ProductDataLoader>();
            Engine.Set(loader, "iaps", iap);
            Engine.Set(loader, "categories", categories);
            Engine.Set(loader, "iapListUrl", "http://" + settings.Web + "/iaps");
            Engine.Set(loader, "bundleUrl", "http://" + settings.Web + "/bundles/%/%");

            // ServerJoiner clears the scene elements as it connects; IAPStore.ClientConnect looks up the play button,
            // which here is in the start menu, so it registers again on connect unless the menu was shown after
            // the clear (a debug join), which registered it already.
            Object.FindObjectOfType<HotNetworkManager>().OnClientConnectEvent += c =>
            {
                // Any exception from Get is taken to mean the button is not registered. The catch
                // then registers the SceneElement of the start menu's playButton under the same
                // reference.
                try { SceneElements.Get(Scenes.Assets.Reference("PlayButton")); }
                catch (System.Exception) { SceneElements.Register(Scenes.Assets.Reference("PlayButton"), ((PlayButton)Engine.Get(Object.FindObjectOfType<PlayerStartMenu>(), "playButton")).GetComponent<SceneElement>()); }
            };

            // The store opens with its button: a store there from the start would make ServerJoiner connect only once it closes.
            var store = Ui.Panel(canvas, "StoreMenu", false);
            // The store button and its panel both sit directly under canvas, and the panel starts
            // hidden.
            Ui.Button(canvas, "StoreButton", () => store.SetActive(true));
            var manager = store.AddComponent<StoreManager>();
            // The close button both hides the panel and raises the manager's closed event.
            Ui.Button(store.transform, "CloseStoreButton", () => store.SetActive(false), manager.RaiseOnStoreClosed);
            var containers = store.AddComponent<StoreContainers>();
            var sidebars = store.AddComponent<StoreSidebars>();
            Engine.Set(manager, "defaultName", "Default");
            Engine.Set(manager, "containerManager", containers);
            Engine.Set(manager, "sidebarManager", sidebars);
            // The three prefabs come from the builders below: Container, Sidebar and Item.
            Engine.Set(manager, "containerPrefab", Engine.Prefab(Container));
            Engine.Set(manager, "sidebarPrefab", Engine.Prefab(Sidebar));
            Engine.Set(manager, "itemPrefab", Engine.Prefab(Item));
            Engine.Set(manager, "containerParent", Ui.Panel(store.transform, "Containers", true).transform);
            Engine.Set(manager, "sidebarParent", Ui.Panel(store.transform, "Sidebars", true).transform);
            Engine.Set(manager, "defaultIcon", Sprite("None"));
            Engine.Set(manager, "productCategories", categories);
            // The restore button calls the manager's RestorePurchases; the manager receives the
            // button's GameObject, not the Button.
            Engine.Set(manager, "restorePurchases", Ui.Button(store.transform, "RestorePurchases", manager.RestorePurchases).gameObject);
        }

        /// <summary>The HUD's chat options: each sends its emote.</summary>
        public static void ClientGame(Settings settings, Transform hud)
        {
            var chat = Ui.Add<MobileChatTextUpdater>(hud, "ChatOptions");
            // Four options are built, named Chat1 to Chat4 with labels Chat1Text to Chat4Text; the
            // loop runs i from 0 to 3 and adds one for each name.
            var options = new PlayerChatOptions[4];
            for (var i = 0; i < options.Length; i++)
            {
                var button = Ui.Button(chat.transform, "Chat" + (i + 1));
                options[i] = button.gameObject.AddComponent<PlayerChatOptions>();
                Engine.Set(options[i], "text", Ui.Label(button.transform, "Chat" + (i + 1) + "Text", ""));
                // Each button's click calls SendChatIndex on its own PlayerChatOptions.
                button.onClick.AddListener(options[i].SendChatIndex);
            }
            Engine.Set(chat, "buttons", options);
            // The updater is registered as ChatOptions, the name that PlayerChat's chatOptions
            // refers to in Player.
            Scenes.Assets.Element(chat, "ChatOptions");
        }

        /// <summary>
        /// Creates a ProductCategory at run time; defaultPrefab may be null, as it is for tags and
        /// emotes.
        /// </summary>
        private static ProductCategory Category(string name, string text, Color color, GameObject defaultPrefab)
        {
            var category = ScriptableObject.CreateInstance<ProductCategory>();
            category.name = name;
            Engine.Set(category, "sidebarText", text);
            Engine.Set(category, "sidebarColor", color);
            Engine.Set(category, "defaultPrefab", defaultPrefab);
            return category;
        }

        /// <summary>
        /// The shared start of every product: a new definition of type T named after id, with its
        /// IAP name and a 1×1 icon sprite that is also named after id.
        /// </summary>
        private static T Definition<T>(string id, string iapName) where T : ObvitecProductDefinition
        {
            var definition = ScriptableObject.CreateInstance<T>();
            definition.name = id;
            Engine.Set(definition, "iapName", iapName);
            Engine.Set(definition, "icon", Sprite(id));
            return definition;
        }

        /// <summary>
        /// The definition is returned straight from Engine.Set, which yields it as a
        /// PrefabDefinition.
        /// </summary>
        private static PrefabDefinition Prefab(string id, string iapName, GameObject prefab)
        {
            return Engine.Set(Definition<PrefabDefinition>(id, iapName), "prefab", prefab);
        }

        /// <summary>
        /// The bubble is set first, then the emotes are appended to the definition's Emotes list in
        /// the order given.
        /// </summary>
        private static EmoteDefinition Emotes(string id, string iapName, GameObject bubble, params Emote[] emotes)
        {
            var definition = Engine.Set(Definition<EmoteDefinition>(id, iapName), "bubble", bubble);
            definition.Emotes.AddRange(emotes);
            return definition;
        }

        /// <summary>
        /// The optional arguments default to null, so an Emote given only text has no sprite, sheet
        /// or prefab.
        /// </summary>
        private static Emote Emote(string text, Sprite sprite = null, Sprite[] sheet = null, GameObject prefab = null)
        {
            var emote = new Emote();
            Engine.Set(emote, "emoteText", text);
            Engine.Set(emote, "emoteSprite", sprite);
            Engine.Set(emote, "emoteSpriteSheet", sheet);
            return Engine.Set(emote, "emotePrefab", prefab);
        }

        private static Sprite Sprite(string name)
        {
            // Each sprite uses a new 1×1 texture and a 1×1 rect. The pivot Vector2.zero is
            // normalised, so it sits at the sprite's bottom-left corner.
            var sprite = UnityEngine.Sprite.Create(new Texture2D(1, 1), new Rect(0f, 0f, 1f, 1f), Vector2.zero);
            sprite.name = name;
            return sprite;
        }

        /// <summary>
        /// A skin is only a tinted SpriteRenderer: no sprite is set, just the colour.
        /// </summary>
        private static GameObject Skin(string name, Color color)
        {
            var skin = new GameObject(name);
            skin.AddComponent<SpriteRenderer>().color = color;
            return skin;
        }

        // The chat bubble: a border in the player's colour round the emote (its text, or its image or animation).
        private static GameObject Bubble()
        {
            // The bubble is built with a RectTransform so it can be laid out as UI. The container
            // panel is made before the border, so it comes first among the children.
            var bubble = new GameObject("Bubble", typeof(RectTransform));
            var container = Ui.Panel(bubble.transform, "EmoteContainer", true).transform;
            var border = Ui.Add<Image>(bubble.transform, "Border");
            var chatBubble = bubble.AddComponent<ChatBubble>();
            Engine.Set(chatBubble, "rect", bubble.transform);
            Engine.Set(chatBubble, "emoteContainer", container);
            Engine.Set(chatBubble, "borderRect", border.transform);
            Engine.Set(bubble.AddComponent<ChatBorderColourSetter>(), "border", border);
            // The emote component is found by its full type name in ChatBubble's assembly and
            // added through the Type overload of AddComponent. It therefore comes back as a plain
            // Component, and its fields are set by name.
            var emote = Ui.Panel(container, "Emote", true).AddComponent(typeof(ChatBubble).Assembly.GetType("Assets.Scripts.UITools.ChatEmote"));
            Engine.Set(emote, "text", Ui.Label(emote.transform, "EmoteText", ""));
            var image = Ui.Add<Image>(emote.transform, "EmoteImage");
            // The emote image carries a SpriteAnimation, beside the text label, under the Emote
            // panel.
            image.gameObject.AddComponent<SpriteAnimation>();
            Engine.Set(emote, "image", image);
            return bubble;
        }

        private static GameObject Container()
        {
            var container = new GameObject("Container", typeof(RectTransform));
            // The container is deactivated before it becomes a prefab, so each container
            // instantiated from it starts inactive.
            container.SetActive(false);
            // The GameObjectReference points at the Content panel, while the ScrollRect below sits
            // on the container itself.
            Engine.Set(container.AddComponent<GameObjectReference>(), "reference", Ui.Panel(container.transform, "Content", true));
            Engine.Set(container.AddComponent<StoreContainer>(), "scrollRect", container.AddComponent<ScrollRect>());
            return container;
        }

        private static GameObject Sidebar()
        {
            // The Button is added with the GameObject, so the sidebar is clickable with no further
            // setup here.
            var sidebar = new GameObject("Sidebar", typeof(RectTransform), typeof(Button));
            var script = sidebar.AddComponent<StoreSidebar>();
            Engine.Set(script, "sidebarText", Ui.Label(sidebar.transform, "SidebarText", ""));
            Engine.Set(script, "colorBackgroundGameObject", Ui.Add<Image>(sidebar.transform, "Background").gameObject);
            return sidebar;
        }

        private static GameObject Item()
        {
            var item = new GameObject("Item", typeof(RectTransform));
            var script = item.AddComponent<StoreItem>();
            Engine.Set(script, "nameUi", Ui.Label(item.transform, "ItemName", ""));
            Engine.Set(script, "priceUi", Ui.Label(item.transform, "ItemPrice", ""));
            Engine.Set(script, "iconUi", Ui.Add<Image>(item.transform, "Icon"));
            Engine.Set(script, "buyUi", Ui.Label(item.transform, "Buy", "Buy").gameObject);
            Engine.Set(script, "equipUi", Ui.Label(item.transform, "Equip", "Equip").gameObject);
            Engine.Set(script, "equippedUi", Ui.Label(item.transform, "Equipped", "Equipped").gameObject);
            // Clicking anywhere on the item calls StoreItem.OnClick; the Buy, Equip and Equipped
            // labels have no buttons of their own.
            item.AddComponent<Button>().onClick.AddListener(script.OnClick);
            item.AddComponent<ItemName>();
            return item;
        }

        /// <summary>The device clicks by name: a store item takes the name it shows.</summary>
        private sealed class ItemName : MonoBehaviour
        {
            private void Start()
            {
                // Start runs once, before the first Update, so the GameObject takes whatever
                // ItemName holds at that moment; later changes are not copied.
                name = GetComponent<StoreItem>().ItemName;
            }
        }
    }
}
