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
        /// <summary>A bot game with this hero for the Sentinel, raised to level 6 by chat with one point in each skill.</summary>
        static Player Hero(string hero, bool learn = true)
        {
            string login;
            var p = MenuTests.InMenu(out login);
            p.Do("click OpenGameSettingsWindow", "toggle BotsGame on", "click OpenGameSettingsWindow", "click FindGame", "wait 1",
                "click SetTeam1", "click PlayGame", "click Hero" + hero, "click PickHeroButton", "wait 1",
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

        static bool IsCreep(PlayerCharacteristics c) { return c.IsCreep && !c.IsBot; }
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
            p.Do("tap 10 2", "wait 18");
            var hits = new Hits().Watch();

            // Hook: flies toward the tap, catches the first unit it touches, damages it and pulls it back.
            var mana = Me.Model.ManaCurrent;
            var creep = Enemies(c => IsCreep(c) && Distance(c, Me) < 15).OrderByDescending(c => c.Model.HealthCurrent).First();
            var before = Distance(creep, Me);
            p.Do("click StartSkill0", Tap(creep), "wait 1.2");
            var hooked = hits.By(Me, 90).Single();
            Assert.True(Distance(hooked, Me) < before - 3);
            Assert.InRange(mana - Me.Model.ManaCurrent, 108, 110);
            Assert.Contains("StartSkill0: <button, disabled> image Hook\nCoolDown0: \"13\"", p.Do("show SkillSlot0"));

            // Dismember: holds the caught unit stunned and hurts it each second, until a new tap.
            p.Do("click StartSkill3", Tap(hooked), "wait 1.1");
            Assert.True(Held(hooked) && Held(Me));
            Assert.Equal(new[] { hooked, hooked }, hits.By(Me, 60));
            p.Do("tap 10 2", "wait 0.1");
            Assert.False(Held(hooked) || Held(Me));

            // Rot: hurts and slows the enemies around and the caster; off again, the slow goes.
            var health = Me.Model.HealthCurrent;
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(325 * 0.83, hooked.Model.SpeedOfMove, 3);
            p.Do("wait 0.4");
            Assert.Contains(hooked, hits.By(Me, 6));
            Assert.True(Me.Model.HealthCurrent < health);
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
            Assert.InRange(mana - Me.Model.ManaCurrent, 74, 75);
            Assert.Contains("CoolDown0: \"5\"", p.Do("show SkillSlot0"));
            p.Do("wait 4");
            Assert.Equal(325, creep.Model.SpeedOfMove, 3);

            // Overpower: much faster attacks for three hits.
            p.Do("click StartSkill1", "wait 0.1");
            Assert.Equal(400, Me.UppedSpeedOfAttack);
            var count = hits.All.Count(h => h.From == Me);
            p.Do("wait 1", Tap(Enemies(IsCreep).First()), "wait 2");
            Assert.InRange(hits.All.Count(h => h.From == Me) - count, 3, 4);
            Assert.Equal(0, Me.UppedSpeedOfAttack);

            // Enrage: Fury Swipes hit half again as hard, and Ursa takes a fifth of the damage, for a while.
            var furySwipes = SkillPicker.SkillPickerScript.GetComponentInChildren<Furyswipes>();
            p.Do("click StartSkill3", "wait 0.1");
            Assert.Equal(7.5, furySwipes.AdditionalFuryDamage);
            var health = Me.Model.HealthCurrent;
            p.Do("type GameChat/InputLine /setdamage 100", "click GameChat/SendMessageToChat");
            Assert.Equal(20, health - Me.Model.HealthCurrent, 3);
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

            // Dragon Slave: a wave of fire toward the tap that hurts every enemy on its way.
            var mana = Me.Model.ManaCurrent;
            p.Do("click StartSkill0", Tap(Enemies(IsCreep).First()), "wait 1.3");
            Assert.NotEmpty(hits.By(Me, 85));
            Assert.InRange(mana - Me.Model.ManaCurrent, 98, 100);
            Assert.Contains("CoolDown0: \"7\"", p.Do("show SkillSlot0"));

            // Light Strike Array: a moment later the enemies at the point are hurt and stunned; each cast warms Fiery Soul.
            var creep = Enemies(IsCreep).First();
            p.Do("click StartSkill1", Tap(creep), "wait 0.9");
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
            Assert.InRange(mana - Me.Model.ManaCurrent, 278, 280);
            Assert.Contains("CoolDown3: \"69\"", p.Do("show SkillSlot3"));

            // Fiery Soul wears off ten seconds after the last cast.
            p.Do("wait 8");
            Assert.Equal(295, Me.Model.SpeedOfMove, 3);
            Assert.Equal(0, Me.UppedSpeedOfAttack);
        }
    }
}
