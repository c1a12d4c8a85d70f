/*
 * Builds in code the objects a Unity scene would hold and drives them from text commands. The
 * constructor makes an inactive root holding one pcloud, its wait panel and one dlgbox. A method
 * of scenes adds its own scripts, and wire fills their unset public fields. open then activates
 * the root and runs frames until idle. exec takes one line at a time: wait, key and ticket are
 * commands, a path with parentheses calls a method, = or += sets a member, and a bare path prints
 * a value found by resolve from main.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Linq;
using System.Reflection;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

// What a Unity scene holds, built in code: objects named after the fields that they fill, one pcloud and one dlgbox.
public class scene
{
    /// <summary>
    /// Parent of every object that obj makes without a parent, so its active flag governs the whole
    /// scene.
    /// </summary>
    public GameObject root;
    public pcloud cloud;
    public dlgbox dlg;
    public MonoBehaviour main;

    public scene()
    {
        root = new GameObject("scene");
        // While root is inactive, AddComponent calls no OnEnable and Frame runs no Start, so every
        // script is wired before any of them runs.
        root.SetActive(false);
        cloud = add<pcloud>("cloud");
        cloud.waitpanel = obj("waitpanel");
        add<rotatewaiticon>("icon", cloud.waitpanel);
        add<Text>("version", cloud.waitpanel).gameObject.AddComponent<updateversion>();
        cloud.waitpanel.SetActive(false);
        dlg = add<dlgbox>("dlg");
        wire(dlg, dlg.gameObject);
        dlg.panel.SetActive(false);
    }

    // the sign-in scene goes, the user signs in, the named scene comes and runs until it is idle
    public static scene open(string name, int loginid, params int[] owners)
    {
        // Loading scene 0 destroys every existing root object and drops all coroutines, so it must
        // come before the scenes method builds the new scene.
        SceneManager.LoadScene(0);
        login.loginid = loginid;
        login.loginowner = owners[0];
        // Set before the scene is built, since scan fills its dropdown from this list; owner 12 is
        // named "Propriétaire 12".
        pcloud.p_owners = owners.Select(o => new pcloud.p_owner { id = o, name = "Propriétaire " + o.ToString() }).ToList();
        scene s = (scene)typeof(scenes).GetMethod(name).Invoke(null, null);
        s.root.SetActive(true);
        s.settle();
        return s;
    }

    public GameObject obj(string name, GameObject parent = null)
    {
        GameObject g = new GameObject(name);
        g.transform.SetParent((parent ?? root).transform);
        return g;
    }

    public T add<T>(string name, GameObject parent = null) where T : Component, new()
    {
        return obj(name, parent).AddComponent<T>();
    }

    // fills the empty public fields of c as the scene would: the scene's script of that type, else a new object under parent
    public void wire(Component c, GameObject parent)
    {
        foreach (FieldInfo f in c.GetType().GetFields(BindingFlags.Instance | BindingFlags.Public))
        {
            // Fields that a scenes method set beforehand are kept, which is how it overrides what
            // wire would make.
            if (f.GetValue(c) != null)
                continue;
            if (f.FieldType == typeof(GameObject))
                f.SetValue(c, obj(f.Name, parent));
            else if (typeof(Component).IsAssignableFrom(f.FieldType))
            {
                // Only the scripts' own assembly is searched, by exact type and including inactive
                // objects, so the one pcloud fills every pcloud field; library types such as Text
                // always get a new object.
                Component found = f.FieldType.Assembly == typeof(pcloud).Assembly ? (Component)root.GetComponentsInChildren<Component>(true).FirstOrDefault(x => x.GetType() == f.FieldType) : null;
                if (found == null)
                {
                    GameObject g = obj(f.Name, parent);
                    found = (Component)typeof(GameObject).GetMethod("AddComponent").MakeGenericMethod(f.FieldType).Invoke(g, null);
                    if (found is Dropdown d)
                        d.captionText = add<Text>("caption", g);
                    if (found is TMP_Dropdown td)
                        td.captionText = add<TMP_Text>("caption", g);
                    if (found is Canvas)
                        g.GetComponent<RectTransform>().sizeDelta = new Vector2(1280, 720);
                    // New scripts of the own assembly are wired in turn under their own object, so
                    // fields reached through fields are filled too.
                    if (f.FieldType.Assembly == typeof(pcloud).Assembly)
                        wire(found, g);
                }
                f.SetValue(c, found);
            }
        }
    }

    // frames until pcloud's channel 1 is idle and no coroutine runs
    public void settle()
    {
        Engine.Frame();
        // The result of RunUntil is dropped, so after 30 seconds exec goes on as if the scene were
        // idle.
        Engine.RunUntil(() => cloud.currequest == 0 && !Engine.busy, 30000);
    }

    public string exec(string line)
    {
        string output = null;
        // Words are split on single spaces: "wait 500" runs frames for 500 ms, and "key Tab" holds
        // Tab down for one frame.
        string[] w = line.Trim().Split(' ');
        if (w[0] == "wait")
        {
            Engine.Run(int.Parse(w[1]));
            settle();
            return null;
        }
        if (w[0] == "key")
        {
            Engine.PressKey(Enum.Parse<KeyCode>(w[1]));
            settle();
            return null;
        }
        if (w[0] == "ticket")
        {
            string code = "";
            cloud.CryptString("BT2" + w[1] + "." + w[2], ref code, 0);
            return code;
        }
        int eq = line.IndexOf('=');
        int par = line.IndexOf('(');
        // A parenthesis before any = makes a call, so "open(3)" calls open with 3, while "x=f(1)"
        // is an assignment.
        if (par >= 0 && (eq < 0 || par < eq))
        {
            (object target, string method) = resolve(line.Substring(0, par).Trim());
            // Takes the text between the first ( and the last ) and splits it at every comma.
            string args = line.Substring(par + 1, line.LastIndexOf(')') - par - 1);
            string[] a = args.Trim().Length == 0 ? new string[0] : args.Split(',');
            MethodInfo m = target.GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).First(x => x.Name == method && x.GetParameters().Length == a.Length);
            object[] values = m.GetParameters().Select((p, i) => convert(a[i].Trim(), p.ParameterType)).ToArray();
            try
            {
                // An exception inside the method is logged and leaves output null; the scene is
                // still settled.
                output = m.Invoke(target, values)?.ToString();
            }
            catch (TargetInvocationException e)
            {
                Debug.LogException(e.InnerException);
            }
        }
        else if (eq >= 0)
        {
            // "name+=x" appends x to the current string without conversion, so "ab" followed by
            // "+=c" gives "abc".
            bool append = line[eq - 1] == '+';
            (object target, string member) = resolve(line.Substring(0, append ? eq - 1 : eq).Trim());
            string value = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            Type t = membertype(target, member);
            set(target, member, append ? (string)get(target, member) + value : convert(value, t));
        }
        else
        {
            (object target, string member) = resolve(line.Trim());
            output = show(get(target, member));
        }
        settle();
        return output;
    }

    static string show(object v)
    {
        // Lists print their items joined by " | ", each item shown the same way; dropdown options
        // print their text, and null prints "null".
        if (v is IEnumerable e && !(v is string))
            return string.Join(" | ", e.Cast<object>().Select(show));
        return v == null ? "null" : v is Dropdown.OptionData o ? o.text : v is TMP_Dropdown.OptionData to ? to.text : Convert.ToString(v, CultureInfo.InvariantCulture);
    }

    // a.b.c: the object that holds c, and "c"; a segment may be a name of the scene's objects, a member of an object's components
    (object, string) resolve(string path)
    {
        string[] parts = path.Split('.');
        object target = main;
        // Each earlier segment is read as a member of the current object, and when that gives
        // null, as the name of any scene object, so "panel.activeSelf" finds the object named
        // panel; an unknown name throws.
        for (int i = 0; i < parts.Length - 1; i++)
            target = get(holder(target, parts[i]), parts[i]) ?? root.GetComponentsInChildren<Transform>(true).First(x => x.gameObject.name == parts[i]).gameObject;
        string last = parts[parts.Length - 1];
        return (holder(target, last.Split('[')[0]), last);
    }

    /// <summary>
    /// A GameObject without a member or public method of that name stands for the first component
    /// in its tree, inactive ones included, that has one; otherwise the target is returned as it
    /// is.
    /// </summary>
    static object holder(object target, string name)
    {
        if (target is GameObject g && member(g, name) == null && g.GetType().GetMethod(name) == null)
            return g.GetComponentsInChildren<Component>(true).FirstOrDefault(c => member(c, name) != null || c.GetType().GetMethod(name) != null) ?? target;
        return target;
    }

    static MemberInfo member(object target, string name)
    {
        return target.GetType().GetMember(name.Split('[')[0], BindingFlags.Instance | BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).FirstOrDefault(m => m is FieldInfo || m is PropertyInfo);
    }

    static object get(object target, string name)
    {
        // "rows[2]" reads the member rows, then item 2 of it as an IList.
        int k = name.IndexOf('[');
        object v;
        MemberInfo m = member(target, k < 0 ? name : name.Substring(0, k));
        if (m == null)
            return null;
        v = m is FieldInfo f ? f.GetValue(target) : ((PropertyInfo)m).GetValue(target);
        if (k >= 0)
            v = ((IList)v)[int.Parse(name.Substring(k + 1).TrimEnd(']'))];
        return v;
    }

    static Type membertype(object target, string name)
    {
        MemberInfo m = member(target, name);
        return m is FieldInfo f ? f.FieldType : ((PropertyInfo)m).PropertyType;
    }

    static void set(object target, string name, object value)
    {
        MemberInfo m = member(target, name);
        if (m is FieldInfo f)
            f.SetValue(target, value);
        else
            ((PropertyInfo)m).SetValue(target, value);
    }

    static object convert(string s, Type t)
    {
        // Enums are parsed by member name and the rest in invariant culture, so "2.5" gives 2.5
        // for a double.
        if (t == typeof(string))
            return s;
        if (t.IsEnum)
            return Enum.Parse(t, s);
        return Convert.ChangeType(s, t, CultureInfo.InvariantCulture);
    }
}
