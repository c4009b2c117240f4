/*
 * Links script text to the state-chart and sequence objects it belongs to. Method names are built
 * as prefix + id + suffix: the prefix depends on the kind of action or condition, and the suffix
 * marks an action or a condition; CutMethodName splits such a name back into its three parts. The
 * path helpers read '@' paths in script text, where each '/' segment is a parameter name that the
 * current AssetLogic resolves to an asset id, that asset's logic becomes the next step, and an
 * optional '.name' at the end names a property. ProcessScript rewrites those paths into
 * instance-id strings or GetProperty calls, while ResolvePath and GetCleanPath resolve them with
 * case-insensitive parameter names.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using System.Text.RegularExpressions;
using GalsaNia.Game.Core.Assets;
using GalsaNia.StateChart.Engine;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets.Sequence.Actions;

namespace GalsaNia.Game.Core.Scripting
{
    public class ScriptUtil
    {
        public enum ActionType
        {
            EntryAction,
            ExitAction,
            TransitionAction,
            SequenceScriptAction
        }

        public enum ConditionType
        {
            TransitionCondition,
            SequenceConditionActionCondition,
            PostSequenceCondition,
            PreSequenceCondition
        }


        public const String PATH_REGEX = @"@[\w|/|]*(\.[\w]*)?";
        public const String CONDITION_SUFFIX = "_cond";
        public const String ACTION_SUFFIX = "_action";
        public const String ENTRY_PREFIX = "entry_";
        public const String EXIT_PREFIX = "exit_";
        public const String TRANSITION_PREFIX = "transition_";
        public const String SEQUENCEACTION_PREFIX = "seqaction_";
        public const String POSTSEQ_PREFIX = "postseq_";
        public const String PRESEQ_PREFIX = "preseq_";


        public static String BuildSequenceActionMethodName(ScriptAction action)
        {
            return BuildActionMethodName(ActionType.SequenceScriptAction, action.Id);
        }

        public static String BuildStateEntryActionMethodName(BasicState state)
        {
            return BuildActionMethodName(ActionType.EntryAction, state.Id );
        }

        public static String BuildStateExitActionMethodName(BasicState state)
        {
            return BuildActionMethodName(ActionType.ExitAction, state.Id);
        }

        public static String BuildTransitionActionMethodName(GalsaNia.StateChart.Engine.Transition transition)
        {
            return BuildActionMethodName(ActionType.TransitionAction, transition.Id);
        }

        /// <summary>
        /// For an entry action of state "s1" this returns "entry_s1_action"; values outside the
        /// enum give null.
        /// </summary>
        public static String BuildActionMethodName(ActionType actionType, string id )
        {
            switch (actionType)
            {
                case ActionType.EntryAction:
                    return ENTRY_PREFIX + id + ACTION_SUFFIX;
                case ActionType.ExitAction:
                    return EXIT_PREFIX + id + ACTION_SUFFIX;
                case ActionType.TransitionAction:
                    return TRANSITION_PREFIX + id + ACTION_SUFFIX;
                case ActionType.SequenceScriptAction:
                    return SEQUENCEACTION_PREFIX + id + ACTION_SUFFIX;
                default:
                    return null;
            }
        }

        public static String BuildTransitionConditionMethodName(GalsaNia.StateChart.Engine.Transition transition)
        {
            return BuildConditionMethodName(ConditionType.TransitionCondition, transition.Id );
        }

        public static String BuildConditionActionMethodName(ConditionAction conditionAction)
        {
            return BuildConditionMethodName(ConditionType.SequenceConditionActionCondition, conditionAction.Id);
        }

        public static String BuildPreSequenceConditionMethodName(String id)
        {
            return BuildConditionMethodName(ConditionType.PreSequenceCondition, id);
        }

        public static String BuildPostSequenceConditionMethodName(String id)
        {
            return BuildConditionMethodName(ConditionType.PostSequenceCondition, id);
        }

        /// <summary>
        /// For a pre-sequence condition with id "intro" this returns "preseq_intro_cond".
        /// </summary>
        public static String BuildConditionMethodName(ConditionType conditionType, string id)
        {
            switch (conditionType)
            {
                case ConditionType.TransitionCondition:
                    return TRANSITION_PREFIX + id + CONDITION_SUFFIX;
                case ConditionType.SequenceConditionActionCondition:
                    return SEQUENCEACTION_PREFIX + id + CONDITION_SUFFIX;
                case ConditionType.PostSequenceCondition:
                    return POSTSEQ_PREFIX + id + CONDITION_SUFFIX;
                case ConditionType.PreSequenceCondition:
                    return PRESEQ_PREFIX + id + CONDITION_SUFFIX;
                default:
                    return null;
            }
        }


        /// <summary>
        /// Inverse of the two builders: "transition_t1_cond" gives prefix "transition_", id "t1"
        /// and suffix "_cond". The suffix is checked first and cut at its last occurrence, so
        /// "entry_a_action_action" keeps the id "a_action"; a name matching no known suffix or
        /// prefix throws.
        /// </summary>
        public static void CutMethodName(String methodName, out String prefix, out String id, out String suffix)
        {
            string nopostfix = null;

            if (methodName.EndsWith(ACTION_SUFFIX))
            {
                nopostfix = methodName.Substring(0, methodName.LastIndexOf(ACTION_SUFFIX));
                suffix = ACTION_SUFFIX;
            }
            else if (methodName.EndsWith(CONDITION_SUFFIX))
            {
                nopostfix = methodName.Substring(0, methodName.LastIndexOf(CONDITION_SUFFIX));
                suffix = CONDITION_SUFFIX;
            }
            else
            {
                throw new Exception("Unkown suffix for methodname found.");
            }

            if (nopostfix.StartsWith(ENTRY_PREFIX))
            {
                id = nopostfix.Substring(ENTRY_PREFIX.Length);
                prefix = ENTRY_PREFIX;
            }
            else if ( nopostfix.StartsWith(EXIT_PREFIX))
            {
                id = nopostfix.Substring(EXIT_PREFIX.Length);
                prefix = EXIT_PREFIX;
            }
            else if (nopostfix.StartsWith(TRANSITION_PREFIX))
            {
                id = nopostfix.Substring(TRANSITION_PREFIX.Length);
                prefix = TRANSITION_PREFIX;
            }
            else if (nopostfix.StartsWith(SEQUENCEACTION_PREFIX))
            {
                id = nopostfix.Substring(SEQUENCEACTION_PREFIX.Length);
                prefix = SEQUENCEACTION_PREFIX;
            }
            else if (nopostfix.StartsWith(POSTSEQ_PREFIX))
            {
                id = nopostfix.Substring(POSTSEQ_PREFIX.Length);
                prefix = POSTSEQ_PREFIX;
            }
            else if (nopostfix.StartsWith(PRESEQ_PREFIX))
            {
                id = nopostfix.Substring(PRESEQ_PREFIX.Length);
                prefix = PRESEQ_PREFIX;
            }
            else
            {
                throw new Exception("Unkown prefix for methodname found.");
            }


        }

        public static String ProcessScript( String input, AssetLogic caller )
        {

            // Matches are collected once from the original text, while the replacements are
            // applied to the rewritten result.
            Regex regex = new Regex(PATH_REGEX);
            MatchCollection matches = regex.Matches(input);

            String property;
            AssetLogic curLogic;
            String[] path;
            String curTargetId;

            foreach (Match match in matches)
            {
                property = match.Value;
                property = property.Replace("@", "");
                // Each path starts from the calling logic, and a "this" segment anywhere in the
                // path returns to it.
                curLogic = caller;

                //POTENTIAL PROBLEM : What if cases only differ in case, and are different !!!
                //parameters names are case unsensitive ! -> what if a@test/a@Test are not the same a ?!?!
                path = property.Split(new char[] { '/' });
                curTargetId = "";

                for (int i = 0; i < path.Length; i++)
                {

                    // A dot, which the pattern allows only at the end, splits the segment into the
                    // parameter before it and the property name after it.
                    if (path[i].Contains('.'))
                    {
                        string[] sur = path[i].Split(new char[] { '.' });
                        path[i] = sur[0];
                        curTargetId = sur[1];
                    }

                    if (path[i] == "this")
                    {
                        curLogic = caller;
                        continue;
                    }

                    // The parameter is looked up in the case written in the script, unlike in
                    // ResolvePath and GetCleanPath.
                    String refId = curLogic.ResolveParameter(path[i]);

                    Asset asy = PoolManager.Instance.GetAssetById(refId);

                    // A segment that names no asset aborts the whole rewrite with an exception
                    // naming the path and the asset being resolved.
                    if (asy == null)
                    {
                        throw new Exception("ERROR, unable to resolve token" + Environment.NewLine
                            + property + Environment.NewLine + "for a script in the logic of asset" + Environment.NewLine
                            + curLogic.ControlledAsset.Displayname);
                    }

                    curLogic = asy.GetLogic();
                }

                if (string.IsNullOrEmpty(curTargetId))
                {
                    // A path without a property becomes the instance id of the logic it reached,
                    // in double quotes.
                    input = Replace(input, match.Value, '"' + curLogic.InstanceId.ToString() + '"');
                }
                else
                {
                    //Validation check if existend
                    if (!curLogic.Properties.HasProperty(curTargetId))
                    {
                        throw new Exception("ERROR, unable to resolve property" + Environment.NewLine
                            + curTargetId + Environment.NewLine + "for a script in the logic of asset" + Environment.NewLine
                            + curLogic.ControlledAsset.Displayname);
                    }

                    // A property path becomes a typed getter call: for an Int32 property "health"
                    // the text is GetProperty<System.Int32>("<instance id>", "health"). An unknown
                    // property name has already thrown above.
                    Type propType = curLogic.Properties.GetPropertyType(curTargetId);
                    input = Replace(input, match.Value, "GetProperty<" + propType.ToString() + ">(\""
                        + curLogic.InstanceId.ToString() + "\", \""
                        + curTargetId + "\")");
                }
            }

            // Replace swaps only the first remaining occurrence, so a path written twice is
            // matched twice and rewritten once per match.
            return input;
        }

        public static String GetPath(String input)
        {
            Regex regex = new Regex(PATH_REGEX);
            // Returns the first path in the text, or an empty string when there is none.
            return regex.Match(input).Value;
        }

        /// <summary>
        /// Resolves a Path, and returns the logic of the asset in which the path
        /// ends.
        /// </summary>
        /// <param name="path">relative path, e.g. @this/var_test</param>
        /// <param name="caller">the calling AssetLogic for the relative part</param>
        /// <returns>the logic at the end of the path or null, if path wrong.</returns>
        public static AssetLogic ResolvePath(String path, AssetLogic caller)
        {
            Regex regex = new Regex(PATH_REGEX);

            // Text that contains no path anywhere yields null.
            if (!regex.IsMatch(path))
            {
                return null;
            }


            AssetLogic curLogic = caller;

            // All '@' characters are removed and everything after the first '.' is dropped, so a
            // trailing property name plays no part.
            path = path.Replace("@", "");

            String[] dots = path.Split(new char[] { '.' });
            path = dots[0];

            String[] refs = path.Split(new char[] { '/' });

            // Here "this" is skipped only as the first segment. A segment that resolves to no
            // asset, or to an asset without logic, ends the walk: as the last segment it returns
            // the logic reached so far, so "@this/var_test" with var_test a plain variable returns
            // the caller's logic; at any earlier segment it returns null.
            for (int i = 0; i < refs.Length; i++)
            {
                //Exclude this part of the path from resolution
                if (i == 0 && refs[i] == "this")
                {
                    continue;
                }

                // The segment is matched to a parameter name case-insensitively before resolving.
                String paramName = GetCasedParam(refs[i], curLogic);
                String refId = curLogic.ResolveParameter(paramName);
                Asset asy = PoolManager.Instance.GetAssetById(refId);
                AssetLogic log = asy != null ? asy.GetLogic() : null;

                if (asy == null || log == null)
                {
                    if ((i + 1) == refs.Length)
                    {
                        return curLogic;
                    }

                    return null;
                }

                curLogic = log;
            }

            return curLogic;
        }

        /// <summary>
        /// Resolves the actual path with parameter name cased correctly for a given @path and the caller AssetLogic.
        /// </summary>
        /// <param name="path"></param>
        /// <param name="caller"></param>
        /// <returns></returns>
        public static String GetCleanPath(String path, AssetLogic caller)
        {

            Regex regex = new Regex(PATH_REGEX);

            if ( !regex.IsMatch(path) )
            {
                // Text without a path gives an empty string.
                return "";
            }

            string retvalue = "";

            AssetLogic curLogic = caller;

            path = path.Replace("@", "");

            String[] dots = path.Split(new char[] { '.' });
            path = dots[0];

            String[] refs = path.Split(new char[] { '/' });

            for (int i = 0; i < refs.Length; i++)
            {
                //Exclude this part of the path from resolution
                if (i == 0 && refs[i] == "this")
                {
                    // A leading "this" is kept as written.
                    retvalue += refs[i];
                    continue;
                }

                String casedParamName = GetCasedParam(refs[i], curLogic);
                String refId = curLogic.ResolveParameter(casedParamName);
                Asset asy = PoolManager.Instance.GetAssetById(refId);
                AssetLogic log = asy != null ? asy.GetLogic() : null;

                // Segments that resolve to an asset are appended in their proper case, separated
                // by '/': with parameter "Door" pointing to an asset with logic, "@this/door.open"
                // gives "this/Door". The '@' and any property part are never included.
                if (asy != null)
                {
                    if (i != 0)
                    {
                        retvalue += "/";
                    }
                    retvalue += casedParamName;
                }

                // The walk stops after the first segment whose asset is missing or has no logic.
                if (log == null)
                {
                    break;
                }

                curLogic = log;
            }

            return retvalue;
        }

        /// <summary>
        /// Takes an unknown parameter name and returns it cases correctly from the given logic.
        /// </summary>
        /// <param name="param"></param>
        /// <param name="logic"></param>
        /// <returns></returns>
        public static String GetCasedParam(String param, AssetLogic logic)
        {

            // Returns the first parameter key equal to the input once both are lower-cased, or the
            // input unchanged if none matches.
            foreach (String str in logic.Parameters.GetKeys())
            {
                if (str.ToLower() == param.ToLower())
                {
                    return str;
                }
            }
            return param;
        }


        /// <summary>
        /// Replaces only the first occurrence of oldValue; input without it is returned unchanged.
        /// </summary>
        static String Replace(string input, string oldValue, string newValue)
        {
            string modified = input;
            int indexOfPropery = modified.IndexOf(oldValue);
            if (indexOfPropery >= 0)
            {
                modified = modified.Remove(indexOfPropery, oldValue.Length);
                modified = modified.Insert(indexOfPropery, newValue);
            }
            return modified;
        }

       
    }
}
