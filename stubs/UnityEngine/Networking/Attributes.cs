// Stand-in for Unity's UNET (UnityEngine.Networking): the attributes the weaver reads ([SyncVar], [Command], [ClientRpc], [TargetRpc], [ServerCallback], [ClientCallback], [NetworkSettings]).
using System;

namespace UnityEngine.Networking;

[AttributeUsage(AttributeTargets.Class)]
public class NetworkSettingsAttribute : Attribute { public float sendInterval = 0.1f; }

[AttributeUsage(AttributeTargets.Field)]
public class SyncVarAttribute : Attribute { public string hook; }

[AttributeUsage(AttributeTargets.Method)]
public class CommandAttribute : Attribute { public int channel = Channels.DefaultReliable; }

[AttributeUsage(AttributeTargets.Method)]
public class ClientRpcAttribute : Attribute { public int channel = Channels.DefaultReliable; }

[AttributeUsage(AttributeTargets.Method)]
public class TargetRpcAttribute : Attribute { public int channel = Channels.DefaultReliable; }

// Runs only on an active server (silently skipped otherwise).
[AttributeUsage(AttributeTargets.Method)]
public class ServerCallbackAttribute : Attribute { }

// Runs only on an active client (silently skipped otherwise).
[AttributeUsage(AttributeTargets.Method)]
public class ClientCallbackAttribute : Attribute { }
