/*
 * Finds by reflection every concrete subclass of MessageBase in the game's assembly. Each one is
 * built through its widest constructor with sample arguments, written with Serialize, and read
 * back from the bytes into a fresh parameterless instance with Deserialize. AssertSame then
 * compares the sent and received objects recursively, member by member. Sample supplies one fixed
 * value per parameter type and spawns a networked GameObject the first time one is needed, which
 * requires a listening NetworkServer. Dispose shuts that server down and resets the engine after
 * each test.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Assets.Scripts.Purchasing;
using UnityEngine;
using UnityEngine.Host;
using UnityEngine.Networking;
using Xunit;

namespace Tests
{
    /// <summary> Every message of the game survives Serialize, the bytes, and Deserialize. </summary>
    public class MessageRoundTripTests : IDisposable
    {
        /// <summary>
        /// Collected once for the test process from the assembly holding PlayerJoinMessage;
        /// abstract bases are skipped because they cannot be constructed.
        /// </summary>
        private static readonly Type[] Messages = typeof(Assets.Scripts.Vallelio.PlayerJoinMessage).Assembly.GetTypes()
            .Where(t => t.IsSubclassOf(typeof(MessageBase)) && !t.IsAbstract).ToArray();

        /// <summary>
        /// Shared by every GameObject parameter of one message, so at most one object is spawned
        /// per test instance; xUnit builds a fresh instance for each test.
        /// </summary>
        private GameObject spawned;

        public void Dispose()
        {
            // Runs after every test, including those that never spawned, so a server opened by
            // Spawned does not carry into the next case.
            NetworkServer.Shutdown();
            Engine.Reset();
        }

        public static IEnumerable<object[]> MessageTypes()
        {
            // Cases are passed by name rather than as Type, and RoundTrips looks the type up again
            // by that name.
            return Messages.Select(t => new object[] { t.Name });
        }

        [Fact]
        public void EveryMessageTypeIsCovered()
        {
            // Guards against the reflection query quietly finding fewer messages; on failure the
            // assertion message lists the names it did find.
            Assert.True(Messages.Length >= 18, string.Join(", ", Messages.Select(t => t.Name)));
        }

        [Theory]
        [MemberData(nameof(MessageTypes))]
        public void RoundTrips(string name)
        {
            var type = Messages.Single(t => t.Name == name);
            // The constructor with the most parameters is taken so that as many members as
            // possible carry non-default values; a message with only a parameterless constructor
            // round-trips its defaults.
            var ctor = type.GetConstructors().OrderByDescending(c => c.GetParameters().Length).First();
            // A parameter type that Sample does not handle throws NotSupportedException here,
            // failing only that message's case.
            var sent = (MessageBase)ctor.Invoke(ctor.GetParameters().Select(p => Sample(p.ParameterType)).ToArray());

            var writer = new NetworkWriter();
            sent.Serialize(writer);
            // Deserialize fills a blank instance, so every message type also needs a public
            // parameterless constructor.
            var received = (MessageBase)Activator.CreateInstance(type);
            received.Deserialize(new NetworkReader(writer.ToArray()));

            AssertSame(sent, received, name);
        }

        private object Sample(Type type)
        {
            // Non-ASCII characters check that strings survive the writer's encoding.
            if (type == typeof(string)) return "Fire ünd ice";
            if (type == typeof(int)) return 1234567;
            if (type == typeof(uint)) return 70000u;
            if (type == typeof(float)) return 2.5f;
            if (type == typeof(bool)) return true;
            if (type == typeof(byte)) return (byte)3;
            if (type == typeof(Guid)) return new Guid("0f8fad5b-d9cb-469f-a165-70867728950e");
            if (type == typeof(Version)) return new Version(2, 1, 0);
            if (type == typeof(Vector2)) return new Vector2(1.5f, -2f);
            if (type == typeof(Vector3)) return new Vector3(1.5f, -2f, 3f);
            // A GameObject is only a valid sample once it is spawned, so it is spawned on a
            // listening server first.
            if (type == typeof(GameObject)) return Spawned();
            if (type == typeof(string[])) return new[] { "a", "bc" };
            if (type == typeof(List<string>)) return new List<string> { "Developer", "DoubleJump" };
            if (type == typeof(ProductIdReceipt[])) return new[] { new ProductIdReceipt("hat", "r1"), new ProductIdReceipt("trail", "r2") };
            if (type == typeof(Dictionary<string, ProductData>))
                return new Dictionary<string, ProductData> { { "hat", new ProductData("bundles/hat", 2, 77u, 5u) } };
            throw new NotSupportedException(type.Name);
        }

        private GameObject Spawned()
        {
            if (spawned != null) return spawned;
            // Spawn needs an active server, so the server listens before the first object is
            // spawned.
            NetworkServer.Listen(0);
            spawned = new GameObject("Spawned", typeof(NetworkIdentity));
            NetworkServer.Spawn(spawned);
            return spawned;
        }

        private static void AssertSame(object expected, object actual, string path)
        {
            // A null sent string is compared as "" and a null sent collection as an empty array,
            // so members left null still match what Deserialize produces for them.
            if (expected == null && actual is string text) expected = "";
            if (expected == null && actual is IEnumerable items && !(actual is string)) expected = items.Cast<object>().Take(0).ToArray();
            // Strings, value types such as Vector3 and Guid, and Unity objects are compared with
            // Equals, so the spawned GameObject must resolve to the same object on the received
            // side.
            if (expected == null || expected is string || expected.GetType().IsValueType || expected is UnityEngine.Object)
            {
                Assert.True(Equals(expected, actual), path + ": " + expected + " != " + actual);
                return;
            }
            // Dictionaries are checked before lists because they are also IEnumerable; values are
            // matched by key, so entry order does not matter.
            if (expected is IDictionary dict)
            {
                var other = (IDictionary)actual;
                Assert.Equal(dict.Count, other.Count);
                foreach (var key in dict.Keys) AssertSame(dict[key], other[key], path + "[" + key + "]");
                return;
            }
            if (expected is IEnumerable list)
            {
                // Lists and arrays compare in order and the path gains the index, e.g. "Name[1]"
                // for the second receipt.
                var a = list.Cast<object>().ToArray();
                var b = ((IEnumerable)actual).Cast<object>().ToArray();
                Assert.Equal(a.Length, b.Length);
                for (var i = 0; i < a.Length; i++) AssertSame(a[i], b[i], path + "[" + i + "]");
                return;
            }
            // Anything else, such as ProductIdReceipt or ProductData, is compared through its
            // public instance properties and fields, recursing with the member name appended to
            // the path.
            foreach (var p in expected.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
                AssertSame(p.GetValue(expected), p.GetValue(actual), path + "." + p.Name);
            foreach (var f in expected.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                AssertSame(f.GetValue(expected), f.GetValue(actual), path + "." + f.Name);
        }
    }
}
