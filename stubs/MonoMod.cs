//Stand-in for MonoMod's HookGen: hooks on instance methods without arguments, laid by Lib.Harmony
using System;
using System.Collections.Generic;
using System.Reflection;
using HarmonyLib;

namespace MonoMod.RuntimeDetour.HookGen;

public static class HookEndpointManager
{
    private static readonly Harmony harmony = new Harmony("MonoMod.RuntimeDetour.HookGen");
    private static readonly Dictionary<MethodBase, List<Delegate>> hooks = new Dictionary<MethodBase, List<Delegate>>();
    [ThreadStatic]
    private static int originalCalls;

    public static void Add(MethodBase method, Delegate hookDelegate)
    {
        if (!hooks.ContainsKey(method))
        {
            hooks[method] = new List<Delegate>();
            harmony.Patch(method, new HarmonyMethod(typeof(HookEndpointManager), nameof(Prefix)));
        }
        hooks[method].Add(hookDelegate);
    }

    //With no hooks left, the method runs as it was
    public static void Remove(MethodBase method, Delegate hookDelegate) => hooks[method].Remove(hookDelegate);

    //A hooked method runs its newest hook, unless the first hook's orig calls it
    private static bool Prefix(MethodBase __originalMethod, object __instance)
    {
        if (originalCalls > 0)
        {
            originalCalls--;
            return true;
        }
        Run(__originalMethod, hooks[__originalMethod].ToArray(), __instance);
        return false;
    }

    //Each hook's orig runs the hook before it, the first one's the method itself
    private static void Run(MethodBase method, Delegate[] methodHooks, object self)
    {
        if (methodHooks.Length == 0)
        {
            originalCalls++;
            method.Invoke(self, null);
            return;
        }
        Action<object> orig = origSelf => Run(method, methodHooks[..^1], origSelf);
        Delegate hook = methodHooks[^1];
        hook.DynamicInvoke(Delegate.CreateDelegate(hook.Method.GetParameters()[0].ParameterType, orig.Target, orig.Method), self);
    }
}
