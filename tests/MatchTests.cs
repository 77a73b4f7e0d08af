/*
 * Plays matches against bots through the Player's commands. Where a rule needs exact numbers, it
 * reaches into the live game objects: it reads the picked hero through Picker, sets health,
 * experience, level and armour directly, and sends RPCs such as SyncDamage and SetDebuff through
 * PhotonView. InBotGame logs a fresh account into the menu, turns on bot games, finds a game and,
 * when given a hero, picks a side and that hero. Each "wait" advances the game by its seconds, so
 * the positions, timers and health the asserts expect follow from the waits before them.
 */
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using AccountServer;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class MatchTests
    {
        /// <summary>A new account in a game with bots, on the side of that slot (odd: Sentinel), with that hero picked.</summary>
        internal static Player InBotGame(string hero, int slot = 1)
        {
            // A fixed seed makes whatever the game draws from Random come out the same on every
            // run.
            Random.InitState(7);
            string login;
            var p = MenuTests.InMenu(out login);
            // The settings window is clicked once to open it and once more to close it before
            // FindGame.
            p.Do("click OpenGameSettingsWindow", "toggle BotsGame on", "wait 0.1", "click OpenGameSettingsWindow", "click FindGame", "wait 0.5");
            if (hero != null) p.Do("click SetTeam" + slot, "click PlayGame", "click Hero" + hero, "click PickHeroButton", "wait 0.5");
            return p;
        }

        /// <summary>
        /// Read through Picker on every use, so after a respawn or a rejoin it gives whatever
        /// Picker holds at that moment.
        /// </summary>
        static PlayerCharacteristics Hero { get { return Picker.MainCharacteristics; } }

        static PlayerCharacteristics[] Units(bool sentinel, bool creeps)
        {
            // Bots and lane creeps both have IsCreep set; IsBot tells them apart. So Units(false,
            // true) gives the Dire lane creeps and Units(true, false) gives the Sentinel bots.
            return Object.FindObjectsOfType<PlayerCharacteristics>().Where(c => c.IsSentinel == sentinel && c.IsCreep && c.IsBot != creeps).ToArray();
        }

        static PlayerCharacteristics Nearest(PlayerCharacteristics[] units)
        {
            // Dead units are skipped. First throws when none is alive.
            return units.Where(u => !u.GetComponent<Controller>().IsDie)
                .OrderBy(u => (u.transform.position - Hero.transform.position).sqrMagnitude).First();
        }

        /// <summary>
        /// Gives x and z with one decimal, such as "-7.7 -60.0", ready to follow "tap ".
        /// </summary>
        static string At(Component c) { return c.transform.position.x.ToString("0.0") + " " + c.transform.position.z.ToString("0.0"); }

        /// <summary>
        /// This only fills the match chat's input line; the message is sent by a separate click on
        /// GameChat/SendMessageToChat.
        /// </summary>
        static string Chat(string line) { return "type GameChat/InputLine " + line; }

        [Fact]
        public void PickingASideAndAHeroShowsItsStatsSkillsAndMusic()
        {
            var p = InBotGame(null);
            var pick = p.Do("show PickHero");
            Assert.Contains("SetTeam2Label: \"Dire\"", pick);
            // PlayGame stays disabled until a side is picked.
            Assert.Contains("PlayGame: <button, disabled>", pick);
            Assert.Contains("Music: playing pick_hero_music", p.Do("show Music"));

            p.Do("click SetTeam2", "click PlayGame", "click HeroLina");
            Assert.Contains("PickedHero: \"Lina\"", p.Do("show PickedHero"));
            var screen = p.Do("click PickHeroButton", "wait 0.5", "show");
            // The Dire fountain sits at z 105, opposite the Sentinel one at -105.
            Assert.Contains("playerDefault: at 0.0, 105.0", screen);
            Assert.Contains("HealthTextMain: \"560 / 560\"", screen);
            Assert.Contains("IntelligenceValue: \"28\"", screen);
            Assert.Contains("Avatar: image lina_avatar", screen);
            Assert.Contains("StartSkill0: <button, disabled> image DragonSlave", screen);
            Assert.Contains("LevelUpActivatorText: \"Skill points: 1\"", screen);
            Assert.Contains("Music: playing lane_music", screen);
            Assert.Contains("lina_spawn", screen);
            Assert.DoesNotContain("PickTeam", screen);
            Assert.True(Picker.MainPlayer.transform.Find("Models/lina").gameObject.activeSelf);
            Assert.False(Hero.IsSentinel);
        }

        [Fact]
        public void TheHeroMovesByTapAndStickAndTheCameraByDragAndAvatar()
        {
            var p = InBotGame("Void");
            // With the stick held up for one second, the hero moves 7.7 units towards negative x.
            Assert.Contains("playerDefault: at 0.0, -80.0", p.Do("tap 0 -80", "wait 4", "show playerDefault"));
            Assert.Contains("playerDefault: at -7.7, -80.0", p.Do("stick 0 1", "wait 1", "stick 0 0", "show playerDefault"));

            var camera = Camera.main.transform;
            var before = camera.position;
            p.Do("drag 0 -100 0 -80");
            // Dragging from z -100 to z -80 must move the camera more than 10 units towards
            // negative z.
            Assert.True(camera.position.z < before.z - 10);
            Assert.Contains(string.Format(CultureInfo.InvariantCulture, "Main Camera: at {0:0.0}, {1:0.0}", camera.position.x, camera.position.z), p.Do("show"));
            // A short press on the avatar centres the camera on the hero's z.
            p.Do("press Avatar", "release Avatar", "wait 0.1");
            Assert.Equal(Hero.transform.position.z, camera.position.z, 1);

            // After a one-second hold on the avatar, the camera is expected to stay within 3 units
            // behind the walking hero in z.
            p.Do("press Avatar", "wait 1", "release Avatar", "tap -7.7 -60", "wait 1");
            Assert.False(Picker.MainController.Obstacle.activeSelf, "a walking hero is no obstacle on its own path");
            p.Do("wait 2");
            Assert.InRange(camera.position.z, Hero.transform.position.z - 3, Hero.transform.position.z);
        }

        [Fact]
        public void AnEnemyIsHitInMeleeByTapAndShotByTheAttackButton()
        {
            var p = InBotGame("Pudge");
            // The hero walks to z -15 and waits there until the first enemy wave is within reach.
            p.Do("tap 0 -15", "wait 19.5");
            var enemy = Nearest(Units(false, true));
            var health = enemy.Model.HealthCurrent;
            var screen = p.Do("tap " + At(enemy), "wait 3", "show");
            Assert.True(Hero.GetComponent<Controller>().IsAttack);
            Assert.True(enemy.Model.HealthCurrent < health);
            Assert.Contains("meat_hit", screen);
            // Each enemy creep's health bar prints as current/550, and at least one of them must
            // have dropped below 550.
            Assert.Contains(Regex.Matches(screen, @"HBEnemyCreep\(Clone\): (\d+)/550").Cast<Match>(), m => int.Parse(m.Groups[1].Value) < 550);

            // The last hit on a ranged creep behind the fight: gold and the killer's experience.
            enemy = Nearest(Units(false, true).Where(c => !c.IsMelee).ToArray());
            // With 1 health left, the first hit from the tap is the killing one.
            enemy.Model.HealthCurrent = 1;
            var gold = Hero.Model.Gold;
            p.Do("tap " + At(enemy), "wait 6");
            Assert.True(enemy.GetComponent<Controller>().IsDie);
            Assert.InRange(Hero.Model.Gold - gold, 35, 45);
            // The killer's experience must reach at least 57 × 1.5 = 85.5.
            Assert.True(Hero.Model.Exp >= 57 * 1.5);

            // A second game with a ranged hero: AttackNear must shoot a nearby enemy without a tap
            // on it.
            p = InBotGame("Lina");
            p.Do("tap 0 -15", "wait 19.5");
            screen = p.Do("click AttackNear", "wait 3", "show");
            Assert.Contains("lina_shot", screen);
            Assert.Contains("boom", screen);
            Assert.Contains(Units(false, true), c => c.Model.HealthCurrent < c.Model.HealthMax);
        }

        [Fact]
        public void ExperienceLevelsTheHeroUpAndGoldComesOverTime()
        {
            var p = InBotGame("Lina");
            var gold = Hero.Model.StaticGold;
            p.Do("wait 2");
            // Two seconds of match add exactly 3 static gold.
            Assert.Equal(3, Hero.Model.StaticGold - gold);

            var screen = p.Do("click ActivateChat", Chat("/setexp 350"), "click GameChat/SendMessageToChat", "wait 0.1", "show");
            Assert.Contains("Level: \"3\"", screen);
            Assert.Contains("IntelligenceValue: \"34\"", screen);
            Assert.Contains("LevelUpActivatorText: \"Skill points: 3\"", screen);
            Assert.Contains("Filled: fill 0.06", screen);
            // Skills start at -1, so the first point spent on skill 0 brings Skill01Level to 0 and
            // enables its button.
            p.Do("click ActivateSkillLayers", "click LevelUpSkill0", "wait 0.1");
            screen = p.Do("show SkillPicker");
            Assert.Contains("Skill points: 2", screen);
            Assert.Contains("StartSkill0: <button> image DragonSlave", screen);
            Assert.Equal(0, Hero.Model.Skill01Level);
        }

        [Fact]
        public void AHeroThatDiesCountsDownAndRespawnsAtTheHealingFountain()
        {
            var p = InBotGame("Ursa");
            // At the fountain, 300 damage is followed by healing. In 2 s at 2.5 % a second, the
            // hero must get back more than 5 % of its maximum health.
            p.Do("click ActivateChat", Chat("/setdamage 300"), "click GameChat/SendMessageToChat", "wait 0.1");
            var health = Hero.Model.HealthCurrent;
            p.Do("wait 2");
            Assert.True(Hero.Model.HealthCurrent > health + 0.05 * Hero.Model.HealthMax, "the fountain heals 2.5 % of the health a second");

            // The hero first walks away from the fountain, so the 5000 damage kills it and no
            // healing follows.
            p.Do("tap 0 -60", "wait 12", Chat("/setdamage 5000"), "click GameChat/SendMessageToChat", "wait 0.5");
            var screen = p.Do("show");
            // The wait is 8 s at level 1. After 3 + 2 s the screen shows 3, and after another 5 s
            // the hero is back at the fountain with full health.
            Assert.Contains("RespawnTime: \"Respawn in 8\"", screen);
            Assert.Contains("DeathsValue: \"1\"", screen);
            Assert.Contains("ursa_death", screen);
            Assert.True(Hero.GetComponent<Controller>().IsDie);
            Assert.Contains("nothing named playerDefault", p.Do("wait 3", "show playerDefault"));
            Assert.Contains("Respawn in 3", p.Do("wait 2", "show RespawnTime"));
            Assert.Contains("playerDefault: at 0.0, -105.0", p.Do("wait 5", "show playerDefault"));
            Assert.Equal(Hero.Model.HealthMax, Hero.Model.HealthCurrent);
        }

        [Fact]
        public void CreepWavesWalkTheirLanesEveryThirtySecondsAndTowersShoot()
        {
            // The hero is sent to attack the enemy's middle tower.
            var p = InBotGame("Zeus");
            // After 13 s the first Sentinel wave stands on its three lanes: 12 creeps at x -30, 0
            // and 30, and z between -60 and -20.
            p.Do("tap 0 45", "wait 13");
            var wave = Units(true, true);
            Assert.Equal(12, wave.Length);
            Assert.Equal(new[] { -30f, 0f, 30f }, wave.Select(c => c.transform.position.x).Distinct().OrderBy(x => x));
            Assert.All(wave, c => Assert.InRange(c.transform.position.z, -60, -20));

            var screen = p.Do("wait 8", "show");
            Assert.Contains(wave, c => c.Model.HealthCurrent < c.Model.HealthMax);
            Assert.Contains("tower_boom", screen);
            Assert.True(Hero.GetComponent<Controller>().IsDie);
            // The lower bound works out to 45 − 22.2 − 2.5, about 20.3.
            Assert.InRange(Hero.transform.position.z, 45 - 400 / 18f - 2.5f, 45); // within range of the tower's edge (radius 2.5)
            // Pooled creeps that are gone (their owner left) are passed over by the next wave.
            foreach (var pooled in Object.FindObjectsOfType<PhotonView>().Where(v => v.transform.Find("Creep") && !v.transform.Find("Creep").gameObject.activeSelf))
                Object.Destroy(pooled.gameObject);
            p.Do("wait 20");
            // Twenty seconds later, the new wave's 12 creeps must still be behind z -60.
            Assert.Equal(12, Units(true, true).Count(c => c.transform.position.z < -60));
        }

        [Fact]
        public void BotsFightDieAndComeBackAndAPlayerTakesABotsPlace()
        {
            var p = InBotGame(null);
            p.Do("wait 8");
            var dire = GameObject.Find("ZeroPointCreeps/BotDire").transform;
            // Before a player picks Dire, BotDire holds two children. Once a player takes that
            // side, it holds one.
            Assert.Equal(2, dire.childCount);
            Assert.Single(Units(true, false));
            p.Do("click SetTeam2", "click PlayGame", "click HeroZeus", "click PickHeroButton", "wait 0.5");
            Assert.Equal(1, dire.childCount);

            p.Do("wait 14");
            var bot = Units(true, false).Single();
            Assert.True(bot.GetComponent<Controller>().IsAttack || bot.Model.HealthCurrent < bot.Model.HealthMax);
            // Several levels at once: each gives the bot its skill point (its four skills start at -1).
            var level = bot.Model.Level;
            // For example, from level 1 to level 3, two points are added to skills that start at
            // -1 each: −4 + 3 = −1, which is 3 − 4.
            bot.Model.Exp += 1000;
            p.Do("wait 0.1");
            Assert.True(bot.Model.Level >= level + 2);
            Assert.Equal(bot.Model.Level - 4, bot.Model.Skill01Level + bot.Model.Skill02Level + bot.Model.Skill03Level + bot.Model.UltimateLevel);
            var view = bot.GetComponentInParent<PhotonView>();
            // Damage far above any health kills the bot. After 4 s it is inactive, and 8 s later
            // it is back near its base at z -100 to -90 with full health.
            view.RPC("SyncDamage", PhotonTargets.All, view.viewID, 100000.0, view.viewID);
            p.Do("wait 4");
            Assert.False(bot.gameObject.activeSelf);
            p.Do("wait 8");
            Assert.True(bot.gameObject.activeSelf);
            Assert.InRange(bot.transform.position.z, -100, -90);
            Assert.Equal(bot.Model.HealthMax, bot.Model.HealthCurrent);
        }

        [Fact]
        public void TheFogHidesEnemiesOutOfSightOnTheMapAndTheMinimap()
        {
            var p = InBotGame("Lina");
            var screen = p.Do("wait 10", "show");
            // Only the 12 creeps of the player's own wave are printed. The enemy creeps are hidden
            // by their disabled FogShower renderers and have no minimap arrow.
            Assert.Equal(12, screen.Split('\n').Count(l => l.StartsWith("Creep: at")));
            Assert.Contains("ally_creep_arrow", screen);
            Assert.DoesNotContain("enemy_creep_arrow", screen);
            Assert.DoesNotContain(Units(false, true), c => c.transform.Find("FogShower").GetComponent<Renderer>().enabled);

            screen = p.Do("wait 11", "show");
            // Eleven seconds later, enemy creeps have come into sight, so their arrows and
            // renderers appear and more than 12 creeps are printed.
            Assert.Contains("enemy_creep_arrow", screen);
            Assert.Contains(Units(false, true), c => c.transform.Find("FogShower").GetComponent<Renderer>().enabled);
            Assert.True(screen.Split('\n').Count(l => l.StartsWith("Creep: at")) > 12);
        }

        [Fact]
        public void TheChatCarriesMessagesAndCommands()
        {
            var p = InBotGame(null);
            p.Do("type PickChat/InputLine hello", "click PickChat/SendMessageToChat");
            p.Do("click SetTeam1", "click PlayGame", "click HeroZeus", "click PickHeroButton", "wait 0.5");
            // A message sent in the pick screen's chat is still shown in the match chat.
            Assert.Contains("<color=lime>player</color>: hello", p.Do("show ChatTextShort"));
            var chat = p.Do("click ActivateChat", Chat("gg"), "click GameChat/SendMessageToChat", "show GameChat");
            Assert.Contains("hello\n<color=lime>player</color>: gg", chat);
            // Sending clears the input line.
            Assert.Contains("InputLine: []", chat);

            p.Do(Chat("/setdamage 100"), "click GameChat/SendMessageToChat", "wait 0.1");
            // The loss is 100 times the armour multiplier, with 5 allowed above it.
            Assert.InRange(Hero.Model.HealthCurrent, Hero.Model.HealthMax - 100 * Hero.GetArmorMultiplier(), Hero.Model.HealthMax - 100 * Hero.GetArmorMultiplier() + 5);
            p.Do(Chat("/setexp 100"), "click GameChat/SendMessageToChat", "wait 0.1");
            // Sending /setexp 100 leaves 150 experience, and the command itself is not shown in
            // the chat.
            Assert.Equal(150, Hero.Model.Exp);
            Assert.DoesNotContain("setexp", p.Do("show ChatTextFull"));
        }

        [Fact]
        public void ALostConnectionRejoinsTheRoomAndKeepsTheHero()
        {
            string login;
            var p = MenuTests.InMenu(out login);
            // Without bots, the game is found after 6.2 s, and a second peer joins the room.
            p.Do("click FindGame", "wait 6.2", "peer join bob", "wait 0.5");
            p.Do("click SetTeam2", "click PlayGame", "click HeroZeus", "click PickHeroButton", "wait 0.5", "tap 0 80", "wait 4");
            var room = PhotonNetwork.room.Name;
            var exp = Hero.Model.Exp;

            Assert.Contains("ConsoleText: \"Connecting...\"", p.Do("click ActivateChat", Chat("/disconnect"), "click GameChat/SendMessageToChat", "show ConsoleText"));
            var screen = p.Do("wait 1", "show");
            // One second after /disconnect, the player is in the same room again, with the same
            // side, position, avatar and experience, and the console text is gone.
            Assert.Equal(room, PhotonNetwork.room.Name);
            Assert.Contains("playerDefault: at 0.0, 80.0", screen);
            Assert.Contains("Avatar: image zeus_avatar", screen);
            Assert.DoesNotContain("ConsoleText", screen);
            Assert.False(Hero.IsSentinel);
            Assert.Equal(exp, Hero.Model.Exp);
            Assert.Contains("playerDefault: at 0.0, 70.0", p.Do("tap 0 70", "wait 3", "show playerDefault"));

            // Back from the menu after a new start: the room's objects come again and the hero is taken up.
            p = MenuTests.Restarted(p);
            Assert.Contains("playerDefault: at 0.0, 70.0", p.Do("wait 0.2", "click ReturnToRoom", "wait 0.5", "show playerDefault"));
            Assert.Equal("mainMap", p.Scene);
        }

        [Fact]
        public void TheClockTakesTheTimeSentByTheMasterWhenItIsLater()
        {
            InBotGame(null).Do("wait 6");
            GlobalTime.CurrentTimeMins = 1;
            GlobalTime.CurrentTimeSecs = 50;
            GlobalTime.SyncTime(10, 2, 0);
            // The local clock reads 1 min 50 s, which is 110 s. The sent time comes to 130 s,
            // which is later, so it is taken.
            Assert.Equal(130, GlobalTime.GetTimeInSecs());
        }

        [Fact]
        public void ADestroyedBaseEndsTheMatchAndTheResultIsCounted()
        {
            var p = InBotGame("Ursa");
            var login = PlayerPrefs.GetString("LOGIN");
            var baseDire = GameObject.Find("BaseDire").GetComponent<PhotonView>();
            // Destroying the Dire base gives a Sentinel victory. The server records one game and
            // one win for the login.
            baseDire.RPC("SyncDamage", PhotonTargets.AllBuffered, baseDire.viewID, 5000.0, baseDire.viewID);
            Assert.Contains("WinSideText: image sentinel_victory", p.Do("wait 0.5", "show WinSideText"));
            Account account = Servers.Account.Accounts[login];
            Assert.Equal(1, account.Games);
            Assert.Equal(1, account.Wins);

            p.Do("click StartMenu", "wait 0.5");
            Assert.Equal("menuScene", p.Scene);
            Assert.Contains("Games: \"1\"", p.Do("wait 0.2", "show Games"));
        }

        [Fact]
        public void SoundsAndMusicFollowTheSoundSetting()
        {
            string login;
            var p = MenuTests.InMenu(out login);
            p.Do("click OpenSettings", "toggle SoundToggle off", "click OpenSettings", "click OpenGameSettingsWindow", "toggle BotsGame on", "wait 0.1",
                "click OpenGameSettingsWindow", "click FindGame", "wait 0.5", "show");
            // With sound off before the game is found, neither music nor any sounds line appears
            // in the screen.
            var screen = p.Do("click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "tap 0 -80", "wait 2", "show");
            Assert.DoesNotContain("Music: playing", screen);
            Assert.DoesNotContain("sounds:", screen);

            // With sound turned back on, the next game plays lane music and lists the spawn and
            // footstep sounds in order.
            p.Do("click StartMenu", "wait 0.5", "click OpenSettings", "toggle SoundToggle on", "click OpenSettings", "click FindGame", "wait 0.5");
            screen = p.Do("click SetTeam1", "click PlayGame", "click HeroPudge", "click PickHeroButton", "tap 0 -80", "wait 2", "show");
            Assert.Contains("Music: playing lane_music", screen);
            Assert.Contains("lane_music, pudge_spawn, footstep", screen);
        }

        [Fact]
        public void TheBenchmarkPostsItsFrameRates()
        {
            var p = new Player("benchmark");
            Assert.Contains("testingName: \"ВЫПОЛНЕНО\"", p.Do("wait 26", "show"));
            // Five readings of 50 are posted under the key "NULL".
            Assert.Equal("50;50;50;50;50", Servers.Account.FpsReadings["NULL"]);
        }

        // ---- the rules the jobs rest on ----------------------------------------------------------

        [Fact]
        public void DamageIsCutByArmourAndOnlyTheKillingHitReportsADeath()
        {
            InBotGame("Ursa");
            // Armour 6 gives 0.05 × 6 = 0.3, so the multiplier is 1 − 0.3/1.3 ≈ 0.769, and 100
            // damage takes about 76.9 health.
            Assert.Equal(6, Hero.GetGeneralArmor(), 5);
            Assert.Equal(1 - 0.3 / 1.3, Hero.GetArmorMultiplier(), 5);
            var npc = Hero.GeneralNPC;
            var health = Hero.Model.HealthCurrent;
            // SetDamage returns false for a hit that does not kill.
            Assert.False(npc.SetDamage(100, false, null));
            Assert.Equal(health - 100 * (1 - 0.3 / 1.3), Hero.Model.HealthCurrent, 5);

            Hero.Model.StartArmor = -10;
            // With StartArmor -10, the general armour here works out to -7: 0.05 × 7 = 0.35, so
            // the multiplier is 1 + 0.35/1.35 ≈ 1.259.
            Assert.Equal(1 + 0.35 / 1.35, Hero.GetArmorMultiplier(), 5);
            // Only the killing hit returns true. It leaves 0 health, a dead controller and an
            // inactive object.
            Assert.True(npc.SetDamage(10000, false, null));
            Assert.Equal(0, Hero.Model.HealthCurrent);
            Assert.True(Hero.GetComponent<Controller>().IsDie);
            Assert.False(npc.gameObject.activeSelf);
        }

        [Fact]
        public void TheRespawnWaitGrowsWithTheLevel()
        {
            var p = InBotGame("Lina");
            p.Do("wait 12.5", "click ActivateChat", Chat("/setdamage 5000"), "click GameChat/SendMessageToChat", "wait 0.1");
            Assert.Contains("Respawn in 8", p.Do("show RespawnTime"));
            foreach (var wait in new[] { "6:25", "12:44", "18:63", "25:96" })
            {
                // Each pair is level:seconds, so after the level is set to 6 the timer shows 25
                // one second later.
                Hero.Model.Level = int.Parse(wait.Split(':')[0]);
                Assert.Contains("Respawn in " + wait.Split(':')[1] + "\"", p.Do("wait 1", "show RespawnTime"));
            }
            Assert.False(Hero.gameObject.activeSelf);
            // With the level put back to 1, the hero returns within 5 s, so the wait follows the
            // current level rather than the level at death.
            Hero.Model.Level = 1;
            Assert.Contains("playerDefault: at 0.0, -105.0", p.Do("wait 5", "show playerDefault"));
        }

        [Fact]
        public void EachLevelNeedsItsOwnAmountOfExperience()
        {
            InBotGame("Zeus");
            Hero.Model.StrengthBonuses += 4; // as Flesh Heap adds it
            var strength = Hero.Model.Strength;
            // With 200 experience the hero reaches level 2, gains StrengthLvlUpper on top of the
            // bonus, and keeps nothing over.
            Hero.Model.Exp += 200;
            Assert.Equal(2, Hero.Model.Level);
            Assert.Equal(strength + Hero.Model.StrengthLvlUpper, Hero.Model.Strength, 5);
            Assert.Equal(0, Hero.Model.Exp);
            // Level 3 needs 300 more, so 330 leaves 30.
            Hero.Model.Exp += 330;
            Assert.Equal(3, Hero.Model.Level);
            Assert.Equal(30, Hero.Model.Exp);
            // 400, 500 and 600 to level 6, then 615 and 630: several levels at once.
            Hero.Model.Exp += 3000;
            Assert.Equal(8, Hero.Model.Level);
            Assert.Equal(285, Hero.Model.Exp);
            // Skill points are the one from the start plus one for each of the seven levels
            // gained.
            Assert.Equal(1 + 7, SkillPicker.SkillPickerScript.LevelsToUp);

            // Level 25 is the top: 5000 more experience only adds up to 285 + 5000 = 5285.
            Hero.Model.Level = 25;
            Hero.Model.Exp += 5000;
            Assert.Equal(25, Hero.Model.Level);
            Assert.Equal(5285, Hero.Model.Exp);
        }

        [Fact]
        public void DebuffsSlowAndStunUntilTheyAreRemoved()
        {
            var p = InBotGame("Ursa");
            var view = Picker.MainController.PhotonViewObject;
            var controller = Picker.MainController;
            // The arguments are the debuff name, its value and an id. A 20 slow takes 310 down to
            // 248, and removing id 7 restores 310.
            view.RPC("SetDebuff", PhotonTargets.All, "slow", 20.0, 7);
            p.Do("wait 0.1");
            Assert.Equal(248, Hero.Model.SpeedOfMove, 5);
            view.RPC("RemoveDebuff", PhotonTargets.All, "slow", 7);
            Assert.Equal(310, Hero.Model.SpeedOfMove, 5);

            view.RPC("SetDebuff", PhotonTargets.All, "stun", 1.5, 7);
            // During the 1.5 s stun the tap is ignored and the hero stays at z -105. About 2.6 s
            // later the stun is over and the tap moves it.
            p.Do("wait 0.1", "tap 0 -80", "wait 1");
            Assert.True(controller.IsStunned && controller.IsStun);
            Assert.True(controller.StunFX.activeSelf);
            Assert.Equal(-105, Hero.transform.position.z, 1);
            p.Do("wait 0.5", "tap 0 -80", "wait 1");
            Assert.False(controller.IsStunned);
            Assert.True(Hero.transform.position.z > -100);

            // Two stuns overlap: the unit stays stunned until the later one ends.
            view.RPC("SetDebuff", PhotonTargets.All, "stun", 1.0, 7);
            p.Do("wait 0.5");
            view.RPC("SetDebuff", PhotonTargets.All, "stun", 1.5, 8);
            p.Do("wait 1.2");
            Assert.True(controller.IsStunned);
            p.Do("wait 0.5");
            Assert.False(controller.IsStunned);

            // 10.05: a 10 % slow for each skill cooling down, which also cool 5 s longer, for 5 s.
            SkillPicker.SkillPickerScript.CoolDownForSkill(0, 8);
            var attackSpeed = Hero.Model.BaseAttackSpeed;
            view.RPC("SetDebuff", PhotonTargets.All, "slowAttackCoolDown", 10.05, 7);
            p.Do("wait 0.1");
            // With one skill cooling down, the slow is 10 %: 310 × 0.9 = 279, and the attack speed
            // also falls to 0.9 of its value. The 8 s cooldown grows to 8 + 5 = 13.
            Assert.Equal(279, Hero.Model.SpeedOfMove, 3);
            Assert.Equal(attackSpeed * 0.9f, Hero.Model.BaseAttackSpeed, 4);
            Assert.Equal(13, SkillPicker.SkillPickerScript.GetCoolDowns()[0]);
            p.Do("wait 5");
            // After 5 s, the speed is 310 again and no debuffs are left.
            Assert.Equal(310, Hero.Model.SpeedOfMove, 0);
            Assert.Empty(controller.ListOfDebuffs);
        }

        [Fact]
        public void OnlyADestroyedBaseEndsTheMatch()
        {
            var p = InBotGame("Pudge");
            var login = PlayerPrefs.GetString("LOGIN");
            var tower = GameObject.Find("TowerDireMid").GetComponent<Tower>();
            tower.PhotonViewObject.RPC("SyncDamage", PhotonTargets.All, tower.PhotonViewObject.viewID, 1000.0, 1);
            // The tower has 1300 health, so the first 1000 leaves 300. The second hit destroys it
            // and hides its model, but no side wins.
            Assert.Contains("HealthBar: 300/1300", p.Do("show TowerDireMid"));
            tower.PhotonViewObject.RPC("SyncDamage", PhotonTargets.All, tower.PhotonViewObject.viewID, 1000.0, 1);
            Assert.True(tower.IsDestroy);
            Assert.False(tower.Model.activeSelf);
            Assert.False(Object.FindObjectOfType<Winning>().IsWin);

            var own = GameObject.Find("BaseSent").GetComponent<Tower>();
            // Destroying the player's own Sentinel base gives a Dire victory. The server records
            // one game and no win.
            own.PhotonViewObject.RPC("SyncDamage", PhotonTargets.All, own.PhotonViewObject.viewID, 2500.0, 1);
            Assert.Contains("WinSideText: image dire_victory", p.Do("wait 0.5", "show WinSideText"));
            Assert.Equal(1, Servers.Account.Accounts[login].Games);
            Assert.Equal(0, Servers.Account.Accounts[login].Wins);
        }
    }
}
