using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using UnityEngine;
using Xunit;

namespace Tests
{
    public class SkillTests
    {
        /// <summary>A bot game, in the map before the pick.</summary>
        static Player BotGame()
        {
            string login;
            var p = MenuTests.InMenu(out login);
            p.Do("click OpenGameSettingsWindow", "toggle BotsGame on", "click OpenGameSettingsWindow", "click FindGame", "wait 1");
            return p;
        }

        /// <summary>This hero for the Sentinel, raised to level 6 by chat, with one point in each skill.</summary>
        static Player Hero(string hero, bool learn = true, Player p = null)
        {
            p = p ?? BotGame();
            p.Do("click SetTeam1", "click PlayGame", "click Hero" + hero, "click PickHeroButton", "wait 1",
                "click ActivateChat", "type GameChat/InputLine /setexp 1400", "click GameChat/SendMessageToChat", "wait 0.5");
            if (learn) p.Do("click ActivateSkillLayers", "click LevelUpSkill0", "click LevelUpSkill1", "click LevelUpSkill2", "click LevelUpSkill3");
            return p;
        }

        static PlayerCharacteristics Me { get { return Picker.MainCharacteristics; } }

        /// <summary>Living units of the other side (heroes, bots or creeps), the nearest to the hero first.</summary>
        static List<PlayerCharacteristics> Enemies(Func<PlayerCharacteristics, bool> which = null)
        {
            return UnityEngine.Object.FindObjectsOfType<PlayerCharacteristics>()
                .Where(c => c.IsSentinel != Me.IsSentinel && !c.GetComponent<Controller>().IsDie && (which == null || which(c)))
                .OrderBy(c => Distance(c, Me)).ToList();
        }

        /// <summary>The hero spent this much mana since it had that much (less what it won back meanwhile).</summary>
        static void Spent(double cost, double before) { Assert.InRange(before - Me.Model.ManaCurrent, cost - 5, cost); }

        /// <summary>Runs the game until this holds, for at most so many seconds.</summary>
        static void Until(Player p, Func<bool> done, float seconds)
        {
            for (float t = 0; t < seconds && !done(); t += 0.02f) p.Do("wait 0.02");
        }

        static bool IsCreep(PlayerCharacteristics c) { return c.IsCreep && !c.IsBot; }
        /// <summary>The creep of the hero's own side nearest to it.</summary>
        static PlayerCharacteristics Ally() { return UnityEngine.Object.FindObjectsOfType<PlayerCharacteristics>().Where(c => c.IsSentinel == Me.IsSentinel && IsCreep(c)).OrderBy(c => Distance(c, Me)).First(); }
        static float Distance(Component a, Component b) { return Vector3.Distance(a.transform.position, b.transform.position); }
        static string Tap(Component c) { return string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", c.transform.position.x, c.transform.position.z); }
        /// <summary>Held still (by a skill, its own or another's).</summary>
        static bool Held(Component c) { return c.GetComponent<Controller>().IsStunned; }
        /// <summary>Under a stun debuff.</summary>
        static bool Stunned(Component c) { return c.GetComponent<Controller>().IsStun; }

        /// <summary>Every hit that units take from now on, as the skills send it (before armor), with the health it met.</summary>
        class Hits
        {
            public readonly List<(PlayerCharacteristics From, PlayerCharacteristics To, double Raw, double Health)> All = new List<(PlayerCharacteristics, PlayerCharacteristics, double, double)>();
            readonly HashSet<GeneralNPCScript> _watched = new HashSet<GeneralNPCScript>();

            public Hits Watch()
            {
                foreach (var npc in UnityEngine.Object.FindObjectsOfType<GeneralNPCScript>().Where(_watched.Add))
                {
                    var to = npc.GetComponentInParent<PlayerCharacteristics>();
                    npc.SetDamageHandler += (damage, from) => All.Add((from, to, damage / to.GetArmorMultiplier(), to.Model.HealthCurrent + damage));
                }
                return this;
            }

            /// <summary>The units that this unit hit for this much.</summary>
            public List<PlayerCharacteristics> By(PlayerCharacteristics from, double raw)
            {
                return All.Where(h => h.From == from && Math.Abs(h.Raw - raw) < 0.01).Select(h => h.To).ToList();
            }
        }

        [Fact]
        public void PudgeHooksRotsGrowsAndDismembers()
        {
            var p = Hero("Pudge");
            // Hook: a tap beyond the ground's edge is no target, and leaves it armed, with no mana spent.
            var mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill0", "tap 0 250", "wait 0.1");
            Assert.Equal(mana, Me.Model.ManaCurrent);
            // Off again; the wait is 0.16 s short of 18, so that the rest finds the units where they were.
            p.Do("click StartSkill0", "tap 10 2", "wait 17.84");
            var hits = new Hits().Watch();

            // Hook: flies toward the tap, catches the first unit it touches, damages it and pulls it back.
            mana = Me.Model.ManaCurrent;
            var creep = Enemies(c => IsCreep(c) && Distance(c, Me) < 15).OrderByDescending(c => c.Model.HealthCurrent).First();
            var before = Distance(creep, Me);
            p.Do("click StartSkill0", Tap(creep), "wait 1.2");
            var hooked = hits.By(Me, 90).Single();
            Assert.True(Distance(hooked, Me) < before - 3);
            Spent(110, mana);
            Assert.Contains("StartSkill0: <button, disabled> image Hook\nCoolDown0: \"13\"", p.Do("show SkillSlot0"));

            // Dismember: a tap on an ally is refused; the next, on the caught unit, holds it stunned and hurts it each second, until a new tap.
            p.Do("click StartSkill3", Tap(Ally()), "wait 0.02", Tap(hooked), "wait 1.1");
            Assert.True(Held(hooked) && Held(Me));
            Assert.Equal(new[] { hooked, hooked }, hits.By(Me, 60));
            p.Do("tap 10 2", "wait 0.1");
            Assert.False(Held(hooked) || Held(Me));

            // Rot: hurts and slows the enemies around and the caster, and throws nothing; off again, the slow goes.
            var health = Me.Model.HealthCurrent;
            var errors = Engine.Errors.Count;
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(325 * 0.83, hooked.Model.SpeedOfMove, 3);
            p.Do("wait 0.4");
            Assert.Contains(hooked, hits.By(Me, 6));
            Assert.True(Me.Model.HealthCurrent < health);
            Assert.Empty(Engine.Errors.Skip(errors));
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(325, hooked.Model.SpeedOfMove, 3);

            // Flesh Heap: an enemy hero (here a bot) that dies near Pudge gives him strength.
            var bot = Enemies(c => c.IsBot).First();
            var strength = Me.Model.StrengthBonuses;
            p.Do(Tap(bot), "wait 3");
            Assert.InRange(Distance(bot, Me), 0, 10);
            var view = bot.GetComponentInParent<PhotonView>();
            view.RPC("SyncDamage", PhotonTargets.All, view.viewID, 5000.0, Me.GetComponentInParent<PhotonView>().viewID);
            p.Do("wait 0.1");
            Assert.Equal(strength + 1, Me.Model.StrengthBonuses);
        }

        [Fact]
        public void PudgeKilledAsTheHookLeavesHisHand()
        {
            // Killed 0.26 s into the throw, just before the hook leaves his hand: nothing throws, and the hook
            // stays in hand until he throws it again after his respawn.
            var p = Hero("Pudge");
            Func<bool> thrown = () => Me.GetComponent<GeneralPlayerSettings>().PickedHero.GetComponent<MainElements>().ActiveSkillWeapon02.activeSelf;
            var ahead = string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", Me.transform.position.x, Me.transform.position.z + 5);
            var mana = Me.Model.ManaCurrent;
            p.Do("type GameChat/InputLine /setdamage 5000", "click StartSkill0", ahead);
            Until(p, () => Me.Model.ManaCurrent < mana - 100, 1);
            var cast = Time.time;
            Until(p, () => Time.time >= cast + 0.25f, 1);
            var errors = Engine.Errors.Count;
            p.Do("click GameChat/SendMessageToChat", "wait 0.1");
            Assert.True(Me.GetComponent<Controller>().IsDie);
            Assert.Empty(Engine.Errors.Skip(errors));
            p.Do("wait 40");
            Assert.False(Me.GetComponent<Controller>().IsDie || thrown());
            p.Do("click StartSkill0", ahead, "wait 0.4");
            Assert.True(thrown());
        }

        [Fact]
        public void UrsaSwipesShocksOverpowersAndEnrages()
        {
            var p = Hero("Ursa");
            p.Do("tap 10 2", "wait 18");
            var hits = new Hits().Watch();

            // Fury Swipes: each hit on the same creep does 15 more than the one before, and marks it.
            p.Do(Tap(Enemies(c => IsCreep(c) && Distance(c, Me) < 15).OrderByDescending(c => c.Model.HealthCurrent).First()), "wait 4");
            var creep = hits.All.First(h => h.From == Me).To;
            var swipes = hits.All.Where(h => h.From == Me && h.To == creep).Select(h => h.Raw).ToList();
            Assert.True(swipes.Count >= 2);
            double low = Me.Model.AttackStrengthMin + Me.Model.Agility, high = Me.Model.AttackStrengthMax + Me.Model.Agility;
            for (int i = 0; i < swipes.Count; i++) Assert.InRange(swipes[i], low + 15 * (i + 1), high + 15 * (i + 1));
            Assert.NotNull(creep.transform.Find("Ursa_FuryswipesFX"));

            // Earth Shock: hurts and slows the enemies around for 4 s.
            var mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill0", "wait 0.6");
            Assert.Contains(creep, hits.By(Me, 90));
            Assert.Equal(325 * 0.75, creep.Model.SpeedOfMove, 3);
            Spent(75, mana);
            Assert.Contains("CoolDown0: \"5\"", p.Do("show SkillSlot0"));
            p.Do("wait 4");
            Assert.Equal(325, creep.Model.SpeedOfMove, 3);

            // Overpower: much faster attacks for three hits.
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(400, Me.UppedSpeedOfAttack);
            var count = hits.All.Count(h => h.From == Me);
            p.Do("wait 1", Tap(Enemies(IsCreep).First()));
            Until(p, () => Me.UppedSpeedOfAttack == 0, 5);
            Assert.Equal(3, hits.All.Count(h => h.From == Me) - count);

            // Enrage: Fury Swipes hit half again as hard, and Ursa takes a fifth of the damage, for a while.
            var furySwipes = SkillPicker.SkillPickerScript.GetComponentInChildren<Furyswipes>();
            p.Do("click StartSkill3", "wait 0.1");
            Assert.Equal(7.5, furySwipes.AdditionalFuryDamage);
            var health = Me.Model.HealthCurrent;
            p.Do("type GameChat/InputLine /setdamage 100", "click GameChat/SendMessageToChat");
            Assert.InRange(health - Me.Model.HealthCurrent, 17, 20);
            Assert.Contains("CoolDown3: \"50\"", p.Do("show SkillSlot3"));
            p.Do("wait 6");
            Assert.Equal(0, furySwipes.AdditionalFuryDamage);
            Assert.NotEqual(0.2, Me.GetArmorMultiplier());
        }

        [Fact]
        public void LinaSlavesStrikesBurnsAndBlades()
        {
            var p = Hero("Lina");
            p.Do("tap 10 2", "wait 18");
            var hits = new Hits().Watch();

            // Dragon Slave: a wave of fire toward the tap that hurts every enemy on its way, and no other.
            var mana = Me.Model.ManaCurrent;
            var target = Enemies(IsCreep).First();
            var way = new Ray(Me.transform.position, target.transform.position - Me.transform.position);
            p.Do("click StartSkill0", Tap(target), "wait 1.3");
            Assert.NotEmpty(hits.By(Me, 85));
            Assert.All(hits.By(Me, 85), u => Assert.InRange(Vector3.Cross(way.direction, u.transform.position - way.origin).magnitude, 0, 4));
            Spent(100, mana);
            Assert.Contains("CoolDown0: \"7\"", p.Do("show SkillSlot0"));

            // Light Strike Array: a tap off the ground is no target; a moment after the next, the enemies at the point are hurt and
            // stunned; each cast warms Fiery Soul.
            var creep = Enemies(IsCreep).First();
            p.Do("click StartSkill1", "tap 0 250", "wait 0.1", Tap(creep), "wait 0.9");
            var struck = hits.By(Me, 80);
            Assert.Contains(creep, struck);
            Assert.All(struck, u => Assert.True(Stunned(u)));
            Assert.Equal(295 * 1.05, Me.Model.SpeedOfMove, 3);
            Assert.Equal(40, Me.UppedSpeedOfAttack);
            p.Do("wait 1.7");
            Assert.DoesNotContain(struck, u => Stunned(u));

            // Laguna Blade: one heavy blow to one enemy.
            var bot = Enemies(c => c.IsBot && Distance(c, Me) < 17).First();
            mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill3", Tap(bot), "wait 1");
            Assert.True(hits.By(Me, 450).Single().IsBot);
            Spent(280, mana);
            Assert.Contains("CoolDown3: \"69\"", p.Do("show SkillSlot3"));

            // A second cast within ten seconds: Fiery Soul's bonus for two stacks, not added onto the one for one.
            p.Do("wait 3.5", "click StartSkill1", Tap(Enemies(IsCreep).First()), "wait 0.1");
            Assert.Equal(295 * 1.10, Me.Model.SpeedOfMove, 3);
            Assert.Equal(80, Me.UppedSpeedOfAttack);

            // Fiery Soul wears off ten seconds after the last cast.
            p.Do("wait 10");
            Assert.Equal(295, Me.Model.SpeedOfMove, 3);
            Assert.Equal(0, Me.UppedSpeedOfAttack);
        }

        [Fact]
        public void VoidWalksDilatesLocksAndFreezesTime()
        {
            var p = Hero("Void");
            p.Do("tap 10 -40", "wait 9.5");

            // Time Walk: a tap beyond the ground's edge leaves it armed, and the hero where he stands; then a jump to the
            // tapped point that gives back the damage taken in the last two seconds.
            var at = Me.transform.position;
            p.Do("click StartSkill0", "tap 0 250", "wait 0.5");
            Assert.Equal(at, Me.transform.position);
            var health = Me.Model.HealthCurrent;
            var mana = Me.Model.ManaCurrent;
            p.Do("type GameChat/InputLine /setdamage 100", "click GameChat/SendMessageToChat", "wait 0.2");
            Assert.True(Me.Model.HealthCurrent < health - 70);
            p.Do("tap 10 -25", "wait 1");
            Assert.Equal(new Vector2(10, -25), new Vector2(Me.transform.position.x, Me.transform.position.z));
            Assert.InRange(Me.Model.HealthCurrent - health, 0, 5);
            Spent(40, mana);
            Assert.Contains("CoolDown0: \"23\"", p.Do("show SkillSlot0"));

            // Time Dilation: the enemies around move and attack 14 % slower for six seconds.
            p.Do("tap 10 2", "wait 8");
            var creep = Enemies(IsCreep).First();
            float attackSpeed = creep.Model.BaseAttackSpeed;
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(325 * 0.86, creep.Model.SpeedOfMove, 3);
            Assert.Equal(attackSpeed * 0.86f, creep.Model.BaseAttackSpeed, 4);
            Assert.Contains("CoolDown1: \"40\"", p.Do("show SkillSlot1"));
            p.Do("wait 6.1");
            Assert.Equal(325, creep.Model.SpeedOfMove, 3);
            Assert.Equal(attackSpeed, creep.Model.BaseAttackSpeed, 4);

            // Time Lock: now and then an attack stuns and does 50 more.
            creep = Enemies(IsCreep).First();
            var bonus = Enumerable.Range(0, 100).Select(i => Me.GetAdditionalDynamicDamage(creep.gameObject)).ToList();
            Assert.Equal(new[] { 0.0, 50.0 }, bonus.Distinct().OrderBy(b => b));
            p.Do("wait 0.1");
            Assert.True(Stunned(creep));

            // Chronosphere: everyone else inside the sphere is held; Void moves fast in it; for four seconds.
            var inside = Enemies(c => Distance(c, Me) < 5);
            Assert.NotEmpty(inside);
            p.Do("click StartSkill3", "wait 0.5");
            Assert.All(inside, u => Assert.True(Held(u)));
            Assert.Equal(1295, Me.Model.SpeedOfMove, 3);
            p.Do("wait 4.1");
            Assert.DoesNotContain(inside, u => Held(u));
            Assert.Equal(295, Me.Model.SpeedOfMove, 3);

            // Time Dilation cast on a hero (here by an enemy Void, as its debuff arrives): each running
            // cooldown is 6 s longer and slows the hero 14 % more, until the 6 s are over.
            var cooldowns = SkillPicker.SkillPickerScript.GetCoolDowns().ToList();
            var view = Me.GetComponentInParent<PhotonView>();
            view.RPC("SetDebuff", PhotonTargets.All, "slowAttackCoolDown", 14.06, Enemies().First().GetComponentInParent<PhotonView>().viewID);
            p.Do("wait 0.1");
            Assert.Equal(cooldowns.Select(c => c > 0 ? c + 6 : 0), SkillPicker.SkillPickerScript.GetCoolDowns().Select(c => (float)Math.Round(c)));
            Assert.Equal(295 * (1 - 0.14 * cooldowns.Count(c => c > 0)), Me.Model.SpeedOfMove, 3);
            p.Do("wait 6.1");
            Assert.Equal(295, Me.Model.SpeedOfMove, 3);
        }

        [Fact]
        public void ZeusArcsBoltsChargesAndWraths()
        {
            var p = Hero("Zeus");
            p.Do("click LevelUpSkill0", "tap 10 2", "wait 18");
            var hits = new Hits().Watch();

            // Arc Lightning (learned twice): a tap on an ally is refused; from the enemy tapped next it jumps to the nearest others, never twice to one;
            // Static Field: each cast also takes 4 % of the current health of every enemy around.
            var mana = Me.Model.ManaCurrent;
            var creep = Enemies(c => IsCreep(c) && Distance(c, Me) < 14).First();
            p.Do("click StartSkill0", Tap(Ally()), "wait 0.02", Tap(creep), "wait 2.5");
            var arcs = hits.By(Me, 95);
            Assert.True(arcs.Count >= 2);
            Assert.Equal(arcs.Count, arcs.Distinct().Count());
            Spent(80, mana);
            var field = hits.All.Where(h => h.From == Me && Math.Abs(h.Raw - 0.04 * h.Health) < 0.01).Select(h => h.To).ToList();
            Assert.Contains(arcs[0], field);
            // A second arc is drawn as the first was.
            var line = Picker.MainController.GetComponent<GeneralPlayerSettings>().PickedHero.GetComponent<MainElements>().SpecialElementForSkill.GetComponent<LineRenderer>();
            Until(p, () => !line.gameObject.activeSelf, 2);
            p.Do("click StartSkill0", Tap(Enemies(c => IsCreep(c) && Distance(c, Me) < 14).First()), "wait 0.5");
            Assert.True(line.enabled && line.positionCount >= 2);

            // Lightning Bolt: a tap off the ground is no target; the next, on the ground, strikes the enemy hero nearest to it, facing
            // it, and stuns it for a moment.
            var bot = Enemies(c => c.IsBot).First();
            var point = bot.transform.position + (Me.transform.position - bot.transform.position).normalized * 2;
            mana = Me.Model.ManaCurrent;
            var at = Me.transform.position;
            p.Do("click StartSkill1", "tap 0 250", "wait 0.5");
            Assert.Equal(at, Me.transform.position);
            p.Do(string.Format(CultureInfo.InvariantCulture, "tap {0} {1}", point.x, point.z));
            Until(p, () => hits.By(Me, 125).Any(), 4);
            Assert.InRange(Vector3.Angle(Me.transform.forward, bot.transform.position - Me.transform.position), 0, 10);
            p.Do("wait 0.1");
            var struck = hits.By(Me, 125).Single();
            Assert.True(struck.IsBot && Stunned(struck));
            Spent(90, mana);
            Assert.Contains("CoolDown1: \"6\"", p.Do("show SkillSlot1"));

            // Thundergod's Wrath: strikes every enemy hero on the map, wherever it is, and no creep.
            var heroes = Enemies(c => c.IsBot);
            mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill3", "wait 0.6");
            Assert.Equal(heroes.OrderBy(h => h.GetInstanceID()), hits.By(Me, 225).OrderBy(h => h.GetInstanceID()));
            Spent(225, mana);
            Assert.Contains("CoolDown3: \"90\"", p.Do("show SkillSlot3"));

            // Zeus dies before the cast ends: the cast is stopped, and nothing throws.
            var errors = Engine.Errors.Count;
            p.Do("type GameChat/InputLine /setdamage 5000", "click GameChat/SendMessageToChat", "wait 0.1");
            Assert.True(Picker.MainController.IsDie);
            Assert.False(SkillPicker.SkillPickerScript.SkillsActive[3]);
            Assert.Empty(Engine.Errors.Skip(errors));
        }

        [Fact]
        public void SkillsAreRefusedUnlearnedShortOfManaOnCooldownAndOnAnAlly()
        {
            var p = Hero("Lina", learn: false);
            Assert.Contains("no active button StartSkill0", p.Do("click StartSkill0"));
            p.Do("click ActivateSkillLayers", "click LevelUpSkill0", "click LevelUpSkill1", "click LevelUpSkill1", "click LevelUpSkill3", "tap 0 -80", "wait 4");
            var hits = new Hits().Watch();

            // Dragon Slave costs 100 at its first level, Light Strike Array 110 at its second.
            Me.Model.ManaCurrent = 105;
            p.Do("wait 0.1");
            Assert.Contains("no active button StartSkill1", p.Do("click StartSkill1"));
            p.Do("click StartSkill0", "tap 0 -70", "wait 1.3");
            Me.Model.ManaCurrent = Me.Model.ManaMax;
            p.Do("wait 0.1");
            Assert.Contains("StartSkill0: <button, disabled> image DragonSlave\nCoolDown0: \"7\"", p.Do("show SkillSlot0"));
            Assert.Contains("no active button StartSkill0", p.Do("click StartSkill0"));
            p.Do("wait 7");
            Assert.Contains("StartSkill0: <button> image DragonSlave", p.Do("show SkillSlot0"));

            // Laguna Blade costs 420 at its second level.
            Me.Model.UltimateLevel = 1;
            Me.Model.ManaCurrent = 400;
            p.Do("wait 0.1");
            Assert.Contains("no active button StartSkill3", p.Do("click StartSkill3"));
            Me.Model.UltimateLevel = 0;
            Me.Model.ManaCurrent = Me.Model.ManaMax;
            p.Do("wait 0.1");

            // Laguna Blade on an ally: nothing is spent or struck, and the blade waits for an enemy: the next tap on one strikes it.
            var mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill3", Tap(Ally()), "wait 1");
            Assert.Equal(mana, Me.Model.ManaCurrent, 0);
            Assert.DoesNotContain(hits.All, h => h.From == Me);
            Assert.True(SkillPicker.SkillPickerScript.SkillsActive[3]);
            hits.Watch();
            p.Do(Tap(Enemies().First()));
            Until(p, () => hits.By(Me, 450).Any(), 15);
            Assert.NotEmpty(hits.By(Me, 450));
        }

        [Fact]
        public void BotsStrikeWithTheirSkills()
        {
            // One bot of each kind more for the Dire, placed by its spawner as a respawn is, raised level by level.
            var p = BotGame();
            var spawner = GameObject.Find("BotSpawner").GetComponent<ReSpawn>();
            var bots = new[] { "LinaBot", "PlayerBot", "ZeusBot" }
                .Select(name => PhotonNetwork.Instantiate(name, spawner.transform.position, Quaternion.identity, 0, new object[] { true })).ToList();
            foreach (var bot in bots) spawner.BotsToRespawn.Add(bot, -8);
            p.Do("wait 0.1");
            for (int i = 0; i < 14; i++)
            {
                foreach (var bot in bots) bot.GetComponent<PhotonView>().RPC("SetExp", PhotonTargets.All, 100);
                p.Do("wait 0.1");
            }
            // Pudge goes to meet them and keeps at their Ursa.
            Hero("Pudge", false, p).Do("tap 3 0", "wait 14");
            var ursa = bots[1].GetComponentInChildren<PlayerCharacteristics>(true);
            var hits = new Hits();
            for (int i = 0; i < 25; i++)
            {
                hits.Watch();
                p.Do(Tap(ursa), "wait 1");
            }

            // What their skills strike for, at the first to the fourth level.
            Func<Func<int, double>, IEnumerable<double>> levels = damage => Enumerable.Range(0, 4).Select(damage);
            var skills = new[]
            {
                levels(l => 85 + 75 * l).Concat(levels(l => 80 + 40 * l)).Concat(levels(l => 450 + 200 * l)), // Dragon Slave, Light Strike Array, Laguna Blade
                levels(l => 40 + (l + 1) * 50), // Earth Shock
                levels(l => 70 + 25 * l).Concat(levels(l => 125 + 75 * l)).Concat(levels(l => 225 + 100 * l)), // Arc Lightning, Lightning Bolt, Thundergod's Wrath
            };
            for (int i = 0; i < bots.Count; i++)
            {
                var bot = bots[i].GetComponentInChildren<PlayerCharacteristics>(true);
                Assert.True(hits.All.Any(h => h.From == bot && skills[i].Any(d => Math.Abs(h.Raw - d) < 0.01)), bots[i].name);
            }
        }
    }
}
