using System;
using System.Linq;
using System.Text.RegularExpressions;
using Xunit;

namespace Tests
{
    /// <summary> The server ranks the players by experience: every client's leaderboard lists them with kills and weapon, highlights its own rank, and its compass points at the leader. </summary>
    public class RankingTests : IDisposable
    {
        private readonly Game game = new Game();

        public void Dispose()
        {
            game.Dispose();
        }

        private static string Rank(int rank, string name, string weapon, string kills)
        {
            // The rank appears three times, and spacing and trailing space must match exactly.
            // Rank(2, "alex", "Machine Gun", "0 KILLS") gives "Rank2Name:  #2
            // alex\nRank2Weapon: Machine Gun\nRank2Kills: 0 KILLS \n".
            return string.Format("Rank{0}Name:  #{0}     {1}\nRank{0}Weapon: {2}\nRank{0}Kills: {3} \n", rank, name, weapon, kills);
        }

        /// <summary>The compass's bearing on the client's screen (clockwise from up), NaN while it shows none.</summary>
        private static double Compass(World client)
        {
            var bearing = Regex.Match(client.Ui(), @"Compass: (\d+)°");
            // NaN fails every comparison, so a compass that is not shown keeps RunUntil waiting.
            return bearing.Success ? double.Parse(bearing.Groups[1].Value) : double.NaN;
        }

        [Fact]
        public void ThreePlayersAreListedByExperienceOnEveryClientWhichSeesItsOwnRankAndTheCompassOnTheLeader()
        {
            var names = new[] { "sam", "alex", "riley" };
            var clients = names.Select(name => game.JoinStill(name)).ToArray();
            // Sam at 300, alex at 150 and riley at 0 fix the order sam, alex, riley, the same as
            // the join order.
            game.OnServer("sam", "PlayerRelated.PlayerExperienceManager").IntakeExperience(300);
            game.OnServer("alex", "PlayerRelated.PlayerExperienceManager").IntakeExperience(150);
            var board = Rank(1, "sam", "Heavy Cannon", "0 KILLS") + Rank(2, "alex", "Machine Gun", "0 KILLS") + Rank(3, "riley", "Pistol", "0 KILLS");
            for (var i = 0; i < 3; i++)
            {
                var client = clients[i];
                game.RunUntil(() => client.Ui().Contains(board) && client.Ui().Contains("crown: sam"), "leaderboard and crown on " + names[i] + "'s screen");
                // Exactly one line is marked "(you)", and it is the client's own rank: Rank1 for
                // sam, Rank2 for alex, Rank3 for riley.
                Assert.Equal(new[] { "Rank" + (i + 1) + "You" }, Regex.Matches(client.Ui(), @"(\w+): \(you\)").Select(m => m.Groups[1].Value));
                // From where the players are now: they drift a little while their cameras settle on them.
                Func<double> bearing = () =>
                {
                    var leader = game.OnServer("sam").transform.position;
                    var self = Game.Local(client).transform.position;
                    // Atan2 of dx before dy measures clockwise from up. A leader straight to the
                    // right (dx 1, dy 0) gives 90°.
                    return Math.Atan2(leader.x - self.x, leader.y - self.y) * 180 / Math.PI;
                };
                // The leader's own compass is off. The angle difference is wrapped into −180 to
                // 180: a compass of 359 against a bearing of 1 gives (358 + 540) % 360 − 180 = −2,
                // which passes. RunUntil runs inside this iteration, so the shared loop variable i
                // is still this one.
                game.RunUntil(() => i == 0 ? client.Ui().Contains("Compass: off") : Math.Abs((Compass(client) - bearing() + 540) % 360 - 180) <= 2, "compass of " + names[i]);
            }
        }

        [Fact]
        public void KillUpdatesTheKillsShown()
        {
            var riley = game.JoinStill("riley");
            game.JoinStill("sam", vulnerable: true);
            // One blow of 100 from riley must show as "1 KILL", in the singular, and put riley at
            // rank 1.
            game.OnServer("sam", "PlayerRelated.PlayerHealthManager").TakeDamage(game.OnServer("riley"), "riley", 100f, false);
            game.RunUntil(() => riley.Ui().Contains(Rank(1, "riley", "Pistol", "1 KILL")), "riley's kill on the leaderboard");
        }
    }
}
