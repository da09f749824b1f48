/*
 * Checks ExperienceChart's arithmetic on a player prefab with four weapons. The constructor fills
 * the chart's fields by name. The facts then compare the cumulative caps, the rank for an
 * experience total and the mystery-box stage against the costs 100 to 400. xUnit makes a fresh
 * instance per test and disposes it, which calls Engine.Reset.
 */
using System;
using Assets.Scripts.Experience;
using Assets.Scripts.Utilities;
using Assets.Scripts.Weapons;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    public class ExperienceChartTests : IDisposable
    {
        private readonly ExperienceChart chart;

        public ExperienceChartTests()
        {
            // Four weapons: the ranks cost 100, 200, 300 and 400 experience (base 100, curve 0..1 times 400).
            var player = Engine.Prefab(() =>
            {
                var go = new GameObject("Player", typeof(NetworkIdentity));
                // The four objects added to the weapons list set the number of ranks, so every cap
                // and rank below tops out at four.
                var weapons = (ReorderableList_GameObject)Engine.Get(go.AddComponent<GunManager>(), "weapons");
                for (var i = 0; i < 4; i++) weapons.List.Add(new GameObject("Weapon" + i));
                return go;
            });
            chart = ScriptableObject.CreateInstance<ExperienceChart>();
            Engine.Set(chart, "playerPrefab", player);
            Engine.Set(chart, "baseXp", 100);
            Engine.Set(chart, "maxXp", 400);
            // Both keyframes lie on y = x with slope 1, so the curve is the straight line from 0
            // to 1.
            Engine.Set(chart, "xpCurve", new AnimationCurve(new Keyframe(0f, 0f, 1f, 1f), new Keyframe(1f, 1f, 1f, 1f)));
        }

        public void Dispose()
        {
            Engine.Reset();
        }

        [Fact]
        public void LevelCapIsTheSumOfTheRanksBelowCappedAtTheLastGun()
        {
            Assert.Equal(0, chart.GetLevelCap(0));
            Assert.Equal(100, chart.GetLevelCap(1));
            Assert.Equal(300, chart.GetLevelCap(2));
            Assert.Equal(600, chart.GetLevelCap(3));
            // Beyond the last gun the cap stays at 100 + 200 + 300 = 600, and the 400 of the
            // fourth rank is never added.
            Assert.Equal(600, chart.GetLevelCap(9));
            Assert.Equal(600, chart.GetTopGunLevelCap());
        }

        [Fact]
        public void RankGrowsWithExperienceUpToTheWeaponCount()
        {
            Assert.Equal(1, chart.GetRank(0));
            Assert.Equal(1, chart.GetRank(99));
            // Rank rises exactly when experience reaches a cap: 99 is below the cap of 100 and
            // stays at rank 1, while 100 is rank 2.
            Assert.Equal(2, chart.GetRank(100));
            Assert.Equal(3, chart.GetRank(300));
            Assert.Equal(4, chart.GetRank(600));
            Assert.Equal(4, chart.GetRank(100000));
        }

        [Fact]
        public void MysteryBoxStageIsTheLastRank()
        {
            Assert.False(chart.IsAtMysteryBoxStage(3));
            Assert.True(chart.IsAtMysteryBoxStage(4));
        }
    }
}
