/*
 * Looks up the asset named by callerId and, when it has logic, passes the script to
 * LuaScriptUtil.ProcessScript with that logic.
 */
using GalsaNia.StateChart.Engine;
using GalsaNia.Game.Core.Assets.Pools;
using GalsaNia.Game.Core.Assets;

namespace GalsaNia.Game.Core.Scripting.Lua
{
    public class LuaPreprocessor : IScriptPreprocessor
    {
        public string Process(string script, string callerId)
        {
            Asset owner = PoolManager.Instance.GetAssetById(callerId);
            if (owner != null)
            {
                AssetLogic logic = owner.GetLogic();
                if (logic != null)
                {
                    return Scripting.Lua.LuaScriptUtil.ProcessScript(script, logic);
                }
            }

            // An unknown caller id, or an asset without logic, leaves the script unchanged.
            return script;
        }
    }
}
