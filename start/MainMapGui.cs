// The host's part: the GUI of mainMap, wired as its scripts expect: the team and hero pick with its chat,
// then the match's GUI: stats, gold, health and mana, the skill panel with each hero's skills, the
// attack button, the joystick, the chat, the minimap, the respawn countdown and the way back to the menu;
// over all, the game time, the units' bars, the connection note and the win banner. UI objects are named
// after the field or handler they serve.
using System.Collections.Generic;
using System.Linq;
using CnControls;
using UnityEngine;
using UnityEngine.U2D;
using UnityEngine.UI;
using Assets.Test;

namespace GameStart
{
    public static partial class Scenes
    {
        /// <summary>
        /// What MainMapGui hands back to its caller: the match root, the joystick, the respawn
        /// countdown text (built hidden) and the skill panel.
        /// </summary>
        class MatchGui
        {
            public GameObject MainGUI;
            public SimpleJoystick Joystick;
            public Text RespawnTime;
            public SkillPicker Skills;
        }

        /// <summary>
        /// Hero names in the order of the pick buttons and of the skill panel's per-hero children.
        /// Lowercased, they key HeroSkills and the placeholders, so "Zeus" becomes "zeus" and falls
        /// into HeroSkills' default branch.
        /// </summary>
        static readonly string[] Heroes = { "Pudge", "Lina", "Void", "Ursa", "Zeus" };

        static MatchGui MainMapGui(ConnectionCore connection)
        {
            var result = new MatchGui();
            var gui = SceneRoot("GUI");
            With<Canvas>(gui);
            // Winning gets the connection and one placeholder banner per side. Its WinSideText is
            // filled at the end, once that image exists.
            var winning = With<Winning>(gui, w =>
            {
                w.ConnectionCoreScript = connection;
                w.Sentinel = Placeholder("sentinel_victory");
                w.Dire = Placeholder("dire_victory");
            });
            // GotoMenu is made before the match root because the StartMenu button further down
            // binds its handler, and the load screen is attached to it afterwards.
            var gotoMenu = With<GotoMenu>(gui, g => { g.connectionCore = connection; g.GUICanvas = gui.GetComponent<Canvas>(); });
            With<GlobalTime>(Label("GameTime", gui.transform).gameObject);
            // BarsGUI spans the camera's full width and height.
            UI("BarsGUI", gui.transform).GetComponent<RectTransform>().sizeDelta = new Vector2(Camera.Width, Camera.Height);
            With<ConsoleDisplay>(Label("ConsoleText", gui.transform).gameObject);

            // MainGUI is built inactive and handed to the picker, so everything built under it
            // below exists but stays hidden.
            var main = result.MainGUI = Node("MainGUI", gui.transform, false);
            // The picker must come before the skill panel and the game chat, since both take the
            // picker or its chat script.
            var picker = Picker(gui.transform, main);
            Hud(main.transform);
            ShopAndInventory(main.transform);
            result.Skills = SkillPanel(main.transform, picker);
            // The attack button's click goes to the AttackNear method of an AttackButton added to
            // the button's own object.
            var attack = Button("AttackNear", main.transform, null, "attack_near");
            attack.onClick.AddListener(With<AttackButton>(attack.gameObject).AttackNear);
            var stick = UI("Joystick", main.transform);
            // The joystick sits 150 units right of and above its anchor.
            stick.GetComponent<RectTransform>().anchoredPosition = new Vector2(150, 150);
            result.Joystick = With<SimpleJoystick>(stick);
            GameChat(main.transform, picker.ChatScript);
            Minimap(main.transform);
            // The respawn countdown is built hidden; the MatchGui field is how other code reaches
            // it.
            result.RespawnTime = Label("RespawnTime", main.transform);
            result.RespawnTime.gameObject.SetActive(false);
            Button("StartMenu", main.transform, gotoMenu.StartMenu, "to_menu");
            // The load screen hangs off the GUI root, not MainGUI, and is built inactive.
            gotoMenu.LoadScreen = Node("LoadScreen", gui.transform, false);
            Localized("LoadScreenText", gotoMenu.LoadScreen.transform, "loading");

            // The win banner image starts fully transparent (alpha 0), so it exists but is unseen
            // until its color changes.
            winning.WinSideText = With<Image>(Node("WinSideText", gui.transform), i => i.color = new Color(1, 1, 1, 0));
            return result;
        }

        /// <summary>The pick: a side's slot, then a hero; and the chat of the players in the room.</summary>
        static Picker Picker(Transform gui, GameObject main)
        {
            var go = Node("PickHero", gui);
            var picker = With<Picker>(go, p => p.MainGUI = main);
            picker.PickTeam = Node("PickTeam", go.transform);
            Localized("PickTeamTitle", picker.PickTeam.transform, "pick_team");
            picker.BtnSlots = new List<GameObject>();
            picker.Nicknames = new List<Text>();
            picker.NotChoosedNicknames = new List<Text>();
            // Four team slots. Odd ids get the sentinel caption and even ids get dire, so slots 1
            // and 3 are sentinel and 2 and 4 are dire.
            for (int id = 1; id <= 4; id++)
            {
                // The loop variable is copied because a for loop shares one variable across
                // iterations. Without the copy, every button would call SetTeam(5), the value left
                // after the loop.
                var slot = id;
                picker.BtnSlots.Add(Button("SetTeam" + id, picker.PickTeam.transform, () => picker.SetTeam(slot), id % 2 == 0 ? "dire" : "sentinel").gameObject);
                picker.Nicknames.Add(Label("Nickname" + id, picker.PickTeam.transform));
            }
            // A second list of four labels, kept apart from the per-slot nicknames.
            for (int i = 1; i <= 4; i++) picker.NotChoosedNicknames.Add(Label("NotChoosed" + i, picker.PickTeam.transform));

            picker.PickerGUI = Node("PickerGUI", go.transform, false);
            // PlayGame swaps the team page for the hero page. It starts non-interactable, so the
            // swap waits until something enables it.
            picker.PlayGame = Button("PlayGame", picker.PickTeam.transform, () => { picker.PickTeam.SetActive(false); picker.PickerGUI.SetActive(true); }, "play_game");
            picker.PlayGame.interactable = false;
            var heroes = picker.PickerGUI.transform;
            Localized("PickHeroTitle", heroes, "pick_hero_title");
            picker.PickedHero = Localized("PickedHero", heroes, "hero");
            // One button per hero. A click only writes the hero's name into PickedHero;
            // PickHeroButton then calls PickHero.
            foreach (var hero in Heroes)
            {
                var name = hero;
                Button("Hero" + hero, heroes, () => picker.PickedHero.text = name, "hero_" + hero.ToLower());
            }
            Button("PickHeroButton", heroes, picker.PickHero, "pick_hero");

            var chat = Node("PickChat", go.transform);
            // The pick chat gets its picker, text and input line in its setup. Its send button is
            // added afterwards because the button's handler is a method of this chat.
            picker.ChatScript = With<Chat>(chat, c =>
            {
                c.PickerClass = picker;
                c.ChatText = Label("ChatText", chat.transform);
                c.InputLine = Field("InputLine", chat.transform, null);
            });
            picker.ChatScript.SendButton = Button("SendMessageToChat", chat.transform, picker.ChatScript.SendMessageToChat, "send");
            return picker;
        }

        /// <summary>Health, mana, gold and the stats panel that the hero's characteristics fill.</summary>
        static void Hud(Transform main)
        {
            // For Health and Mana: a slider named HealthBar or ManaBar with two labels under it,
            // e.g. HealthTextMain and HealthRegen.
            foreach (var bar in new[] { "Health", "Mana" })
            {
                var slider = With<Slider>(UI(bar + "Bar", main));
                Label(bar + "TextMain", slider.transform);
                Label(bar + "Regen", slider.transform);
            }
            var gold = Node("Gold", main);
            Localized("GoldLabel", gold.transform, "gold");
            Label("GoldValue", gold.transform, "0");

            var stats = Node("Stats", main).transform;
            // The level label starts at 1 and carries the localized level caption as its child.
            Localized("LevelLabel", Label("Level", stats, "1").transform, "level");
            var exp = Node("Exp", stats);
            Localized("ExpLabel", exp.transform, "exp");
            // The experience fill starts empty (fillAmount 0).
            With<Image>(Node("Filled", exp.transform), i => i.fillAmount = 0);
            // Each stat gets a node of its own name holding a caption localized by the lowercased
            // name and a value starting at 0, e.g. Kills holds KillsLabel (kills) and KillsValue.
            foreach (var stat in new[] { "Kills", "Deaths", "Assists", "Strength", "Agility", "Intelligence", "Attack", "Speed", "Shield" })
            {
                var s = Node(stat, stats).transform;
                Localized(stat + "Label", s, stat.ToLower());
                Label(stat + "Value", s, "0");
            }
        }

        /// <summary>
        /// The skill panel: the avatar (tap: the camera jumps to the hero; hold: it follows), four slots (two skills,
        /// the passive, the ultimate) with their level marks, active marks, cooldowns and level-up buttons, and one
        /// child a hero carrying that hero's skills, switched on by the pick.
        /// </summary>
        static SkillPicker SkillPanel(Transform main, Picker picker)
        {
            var go = Node("SkillPicker", main);
            // All the panel's lists start empty and are filled slot by slot in the loop below, so
            // index i of every list belongs to slot i.
            var panel = With<SkillPicker>(go, p =>
            {
                p.PickerScript = picker;
                p.SkillsDnDManagers = new List<SkillsDnDManager>();
                p.SkillsDnD = new List<Image>();
                p.Skills = new List<Image>();
                p.SkillButtons = new List<Button>();
                p.SkillActives = new List<Image>();
                p.LevelUpLayers = new List<GameObject>();
                p.LevelUps = new List<Button>();
                p.CoolDowns = new List<Text>();
            });
            var avatar = UI("Avatar", go.transform);
            // The avatar sits at (60, 660) from its anchor. Its click script gets the terrain
            // mask, 1 << 8 = 256.
            avatar.GetComponent<RectTransform>().anchoredPosition = new Vector2(60, 660);
            panel.Avatar = With<Image>(avatar);
            With<AvatarClick>(avatar, a => a.TerrainMask = Mask(TerrainLayer));
            panel.LevelUpActivator = Button("ActivateSkillLayers", go.transform, panel.ActivateSkillLayers).gameObject;
            panel.LevelUpActivatorText = Label("LevelUpActivatorText", panel.LevelUpActivator.transform);
            // The level-up activator and its text are built first, then the activator is hidden.
            panel.LevelUpActivator.SetActive(false);
            // Four slots: 0 and 1 are skills, 2 is the passive and 3 is the ultimate.
            for (int i = 0; i < 4; i++)
            {
                var slot = i;
                var icon = With<Image>(Node("SkillSlot" + i, go.transform));
                panel.Skills.Add(icon);
                // Four gray level marks, for levels 0 to 3, under each slot icon.
                for (int level = 0; level <= 3; level++) With<Image>(Node("skillLevel" + level, icon.transform), m => m.color = Color.gray);
                // Slot 2, the passive, gets no click action. The other slots call StartSkill with
                // their own copied index.
                var button = Button("StartSkill" + i, icon.transform, i == 2 ? (UnityEngine.Events.UnityAction)null : () => panel.StartSkill(slot));
                panel.SkillButtons.Add(button);
                panel.SkillsDnD.Add(button.GetComponent<Image>());
                panel.SkillsDnDManagers.Add(With<SkillsDnDManager>(button.gameObject));
                panel.SkillActives.Add(With<Image>(Node("SkillActive" + i, icon.transform), m => m.enabled = false));
                panel.CoolDowns.Add(With<Text>(Node("CoolDown" + i, icon.transform), t => t.enabled = false));
                var layer = Node("LevelUpLayer" + i, icon.transform, false);
                panel.LevelUpLayers.Add(layer);
                // Each level-up button lives in its slot's inactive layer and is also hidden
                // itself.
                var up = Button("LevelUpSkill" + i, layer.transform, () => panel.LevelUpSkill(slot), "learn");
                up.gameObject.SetActive(false);
                panel.LevelUps.Add(up);
            }
            // Each hero gets a child named after it, holding its avatar, a sprite atlas of its
            // skill icons and its skill scripts.
            foreach (var hero in Heroes)
            {
                var child = Node(hero, go.transform);
                var skillNames = HeroSkills(hero.ToLower());
                var icons = skillNames.Select(s => Placeholder(s.Name)).ToArray();
                With<ImagesForNPC>(child, n =>
                {
                    n.Avatar = Placeholder(hero.ToLower() + "_avatar");
                    n.SpriteAtlasModule = new SpriteAtlas(icons);
                });
                var scripts = new List<MonoBehaviour>();
                for (int i = 0; i < skillNames.Length; i++)
                {
                    // Skills are added disabled and wired by reflection to the public fields
                    // SkillPickerScript and SkillButton. Skill i takes slot i's button, so
                    // HeroSkills' order must match the slots. A type lacking either field makes
                    // GetField return null, and SetValue then throws.
                    var skill = (MonoBehaviour)child.AddComponent(skillNames[i]);
                    skill.enabled = false;
                    skill.GetType().GetField("SkillPickerScript").SetValue(skill, panel);
                    skill.GetType().GetField("SkillButton").SetValue(skill, panel.SkillButtons[i]);
                    scripts.Add(skill);
                }
                // Links are made only after all of the hero's skills exist, because they are
                // looked up in this list.
                SkillLinks(scripts);
            }
            return panel;
        }

        /// <summary>The links between one hero's skills: Enrage raises Fury Swipes; Static Field hangs on Zeus's other skills.</summary>
        static void SkillLinks(List<MonoBehaviour> skills)
        {
            SkillMasks(skills);
            var enrage = skills.OfType<Enrage>().FirstOrDefault();
            // First() throws when Enrage is present without Furyswipes; HeroSkills puts both in
            // Ursa's set.
            if (enrage != null) enrage.FurySwipesScript = skills.OfType<Furyswipes>().First();
            var field = skills.OfType<StaticField>().FirstOrDefault();
            // Only Zeus's set has StaticField, so every other hero returns here.
            if (field == null) return;
            field.FSkill = skills.OfType<ArcLightning>().First();
            field.SSkill = skills.OfType<LightningBolt>().First();
            field.USkill = skills.OfType<ThundergodsWrath>().First();
        }

        /// <summary>The match's chat: the last line, or (opened) the whole chat with its input line.</summary>
        static void GameChat(Transform main, Chat chat)
        {
            var go = Node("GameChat", main);
            // The two chats are linked both ways: ChatInGame gets the pick chat as PickHeroChat,
            // and the pick chat gets it as GameChat.
            var game = chat.GameChat = With<ChatInGame>(go, c => c.PickHeroChat = chat);
            Button("ActivateChat", go.transform, game.Activate, "chat");
            game.ChatTextShort = Label("ChatTextShort", go.transform);
            game.ChatTextShortObject = game.ChatTextShort.gameObject;
            game.ChatTextFull = Label("ChatTextFull", go.transform);
            game.ChatTextFullObject = game.ChatTextFull.gameObject;
            game.InputLine = Field("InputLine", go.transform, null);
            game.InputLineObject = game.InputLine.gameObject;
            // Sending goes through the pick chat's SendMessageToChat, so both chats share one send
            // handler.
            game.SendButton = Button("SendMessageToChat", go.transform, chat.SendMessageToChat, "send");
            game.SendButtonObject = game.SendButton.gameObject;
            // Only the activate button and the short line stay visible. The full text, the input
            // line and the send button start hidden.
            foreach (var hidden in new[] { game.ChatTextFullObject, game.InputLineObject, game.SendButtonObject }) hidden.SetActive(false);
        }

        /// <summary>The minimap: the arrows the units copy (hidden patterns), one kind for each sort of unit.</summary>
        static void Minimap(Transform main)
        {
            var map = UI("Minimap", main);
            // Each entry is an object name and a sprite key split at the colon. For example,
            // "CreepArrow:ally_creep" yields a disabled image named CreepArrow with the sprite
            // ally_creep_arrow.
            foreach (var arrow in new[] { "PlayerArrow:own_hero", "PlayerArrowBlue:ally_hero", "PlayerArrowEnemy:enemy_hero", "PlayerArrowOrange:ally_bot",
                         "PlayerArrowEnemyOrange:enemy_bot", "CreepArrow:ally_creep", "CreepArrowEnemy:enemy_creep" })
                With<Image>(UI(arrow.Split(':')[0], map.transform), i => { i.sprite = Placeholder(arrow.Split(':')[1] + "_arrow"); i.enabled = false; });
        }
    }
}
