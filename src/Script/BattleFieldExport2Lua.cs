/*
 * Exposes battlefield control to Lua as static C functions. Each one reads its arguments by
 * position from the Lua stack through the state's ObjectTranslator. It then forwards them to the
 * battlefield returned by Game.Instance().GetBattlefield(), or to a warrior, UI object or static
 * manager. It returns how many values it pushed back as Lua results. Batch variants walk the stack
 * in fixed-size groups, so one Lua call can update many warriors or UI objects. Reg binds every
 * function into a Lua state; the functions keep no state of their own and act only on objects
 * reached through Game.Instance() or their arguments.
 */
using UnityEngine;
using LuaInterface;
using System;
using Battle;
using System.Diagnostics;


namespace Script
{
    /// <summary>
    /// Static holder for the exported callbacks. The MonoPInvokeCallback attribute lets native Lua
    /// code call these static methods on AOT platforms. Every method follows the lua_CFunction
    /// rule: the int it returns is the number of values it left on the stack as results for the Lua
    /// caller.
    /// </summary>
    static class BattleFieldExport2Lua
    {
        #region 战场
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorAction(IntPtr L)
        {
            // Argument 1 is the warrior ID and argument 2 is the integer value of a
            // WarriorGroupAction.
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warriorID;
            translator.GetByType<int>(L, 1, out warriorID);

            // Casting an int to an enum never checks that the value names a defined member, so any
            // integer from Lua passes through unchanged.
            WarriorGroupAction action = (WarriorGroupAction)translator.getAsType<int>(L, 2);

            // The ID is handed to the battlefield as is; no warrior lookup or null check happens
            // in this wrapper.
            Game.Instance().GetBattlefield().SetWarriorAction(warriorID, action);

            // Returning 0 means nothing was pushed, so the Lua call yields no values.
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorsAction(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // lua_gettop gives the argument count. Arguments come as (id, action) pairs, so with
            // four arguments the loop runs for index 1 and 3 and stops at 5.
            int gtop = LuaDLL.lua_gettop(L);

            int warriorID = 0;
            WarriorGroupAction action = WarriorGroupAction.GA_IDLE;
            for (int index = 1; index < gtop + 1; index += 2)
            {
                // The same two locals are overwritten for every pair. Each pair is applied as soon
                // as it is read, in stack order, so if an ID appears twice the later pair is the
                // last one applied.
                translator.GetByType(L, index, out warriorID);
                action = (WarriorGroupAction)translator.getAsType<int>(L, index + 1);

                Game.Instance().GetBattlefield().SetWarriorAction(warriorID, action);
            }

            return 0;
        }
        //设置战斗音效
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorsActionAudio(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            int warriorID = 0;
            string audioPath = string.Empty;
            // Arguments are (id, audio path) pairs, walked the same way as in SetWarriorsAction,
            // and each pair is forwarded as soon as it is read.
            for (int index = 1; index < gtop + 1; index += 2)
            {
                translator.GetByType(L, index, out warriorID);
                translator.GetByType(L, index + 1, out audioPath);

                Game.Instance().GetBattlefield().SetWarriorActionAudio(warriorID, audioPath);
            }

            return 0;
        }
        //关闭战斗音效
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int CloseAllWarriorActionAudio(IntPtr L)
        {
            // Takes no arguments and acts on the whole warrior collection rather than on a single
            // ID.
            Game.Instance().GetBattlefield().GetWarriors().CloseAllWarriorActionAudio();
            
            return 0;
        }
        //设置所有战斗音效音量
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetAllWarriorActionAudioVolume(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);
            
            // Only argument 1 is read. The rate is passed through unchanged; this wrapper applies
            // no range check.
            float volumeRate = translator.getAsType<float>(L, 1);

            Game.Instance().GetBattlefield().GetWarriors().SetAllWarriorActionAudioVolume(volumeRate);
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorGoTo(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warriorID;
            translator.GetByType<int>(L, 1, out warriorID);

            // Only x and z are filled, from arguments 2 and 3. y stays 0 from the default
            // constructor, so the goto target always has y = 0.
            Vector3 pos = new Vector3();

            pos.x = translator.getAsType<float>(L, 2);
            pos.z = translator.getAsType<float>(L, 3);

            float speed;
            // Argument 4 is the speed handed to CommanderGoto along with the position.
            translator.GetByType(L, 4, out speed);

            // An unknown ID gives null here, and the call is silently ignored; the function still
            // returns no results.
            Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(warriorID);
            if (war != null)
            {
                war.CommanderGoto(pos, speed);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorsGoTo(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            int warriorID = 0;
            // pos is reused across groups and only its x and z are rewritten, so y stays 0 from
            // Vector3.zero for every warrior.
            Vector3 pos = Vector3.zero;
            float speed = 0;
            // Arguments come in groups of four: id, x, z, speed. With eight arguments, index takes
            // 1 and 5.
            for (int index = 1; index < gtop + 1; index += 4)
            {
                translator.GetByType(L, index, out warriorID);
                pos.x = translator.getAsType<float>(L, index + 1);
                pos.z = translator.getAsType<float>(L, index + 2);
                translator.GetByType(L, index + 3, out speed);

                // A missing warrior only skips its own group; the remaining groups are still
                // applied.
                Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(warriorID);
                if (war != null)
                {
                    war.CommanderGoto(pos, speed);
                }
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetHand2HandTarget(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Both IDs are forwarded without a lookup here, so resolving them is left to the
            // battlefield method.
            int warriorid = translator.getAsType<int>(L, 1);
            int targetid = translator.getAsType<int>(L, 2);

            Game.Instance().GetBattlefield().SetHand2HandTarget(warriorid, targetid);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetHand2HandTargets(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Pairs of (warrior ID, target ID). C# evaluates call arguments left to right, so slot
            // index is read before index + 1.
            for (int index = 1; index < gtop + 1; index += 2)
            {
                Game.Instance().GetBattlefield().SetHand2HandTarget(translator.getAsType<int>(L, index), translator.getAsType<int>(L, index + 1));
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetShotTarget(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warriorid = translator.getAsType<int>(L, 1);
            int targetid = translator.getAsType<int>(L, 2);

            Game.Instance().GetBattlefield().SetShotTarget(warriorid, targetid);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetShotTargets(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Same pair layout as SetHand2HandTargets, forwarded to SetShotTarget instead.
            for (int index = 1; index < gtop + 1; index += 2)
            {
                Game.Instance().GetBattlefield().SetShotTarget(translator.getAsType<int>(L, index), translator.getAsType<int>(L, index + 1));
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorsHP(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            int warriorid = 0;
            float hp = 0;
            float maxhp = 0;
            // Groups of three: id, hp, maxhp. With six arguments, index takes 1 and 4.
            for (int index = 1; index < gtop + 1; index += 3)
            {
                translator.GetByType(L, index, out warriorid);
                translator.GetByType(L, index + 1, out hp);
                translator.GetByType(L, index + 2, out maxhp);

                Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(warriorid);

                // Unknown IDs are skipped, so HP for the other warriors in the batch is still set.
                if (war != null)
                    war.SetHP(hp, maxhp);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetTuJi(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warriorid = translator.getAsType<int>(L, 1);
            int targetid = translator.getAsType<int>(L, 2);

            // Argument 1 is the warrior ID and argument 2 the target ID, both passed straight to
            // the battlefield's SetTuJi.
            Game.Instance().GetBattlefield().SetTuJi(warriorid, targetid);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetTuJis(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Pairs of (warrior ID, target ID), laid out like SetHand2HandTargets.
            for (int index = 1; index < gtop + 1; index += 2)
            {
                Game.Instance().GetBattlefield().SetTuJi(translator.getAsType<int>(L, index), translator.getAsType<int>(L, index + 1));
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetYingJi(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warriorid = translator.getAsType<int>(L, 1);

            // SetYingJi takes only a warrior ID; there is no target argument.
            Game.Instance().GetBattlefield().SetYingJi(warriorid);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetYingJis(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Each stack slot holds one warrior ID, so the step is 1 rather than 2.
            for (int index = 1; index < gtop + 1; index++)
            {
                Game.Instance().GetBattlefield().SetYingJi(translator.getAsType<int>(L, index));
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int AddWarriorFx(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Argument 6 is optional: when the stack holds five or fewer values, 0 is passed in
            // its place. Because arguments are evaluated left to right, slots 1 to 5 are read
            // before the count check.
            float delayTime = Game.Instance().GetBattlefield().AddWarriorFx(translator.getAsType<int>(L, 1),
                translator.getAsType<string>(L, 2), translator.getAsType<bool>(L, 3), translator.getAsType<float>(L, 4),
                translator.getAsType<bool>(L, 5),LuaDLL.lua_gettop(L)> 5?translator.getAsType<int>(L, 6):0);

            // The float computed by the battlefield is pushed as the single Lua result, which is
            // why this returns 1.
            translator.PushByType<float>(L, delayTime);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int AddCWFx(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Calls the AddWarriorFx overload that starts with a string and takes no warrior ID.
            // Its five arguments are a string, a float, a bool and two floats, and its float
            // result goes back to Lua the same way.
            float delayTime = Game.Instance().GetBattlefield().AddWarriorFx(translator.getAsType<string>(L, 1),
                translator.getAsType<float>(L, 2), translator.getAsType<bool>(L, 3), translator.getAsType<float>(L, 4),
                translator.getAsType<float>(L, 5));
            translator.PushByType<float>(L, delayTime);
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int RemoveWarriorFx(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Argument order is warrior ID, effect name, bool flag, the same leading three as
            // AddWarriorFx.
            Game.Instance().GetBattlefield().RemoveWarriorFx(translator.getAsType<int>(L, 1),
                translator.getAsType<string>(L, 2), translator.getAsType<bool>(L, 3));
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetCastingSkillInfo(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Three positional arguments: an int, a bool and a float, forwarded to the
            // battlefield's SetCastingInfo.
            Game.Instance().GetBattlefield().SetCastingInfo(translator.getAsType<int>(L, 1),
                translator.getAsType<bool>(L, 2), translator.getAsType<float>(L, 3));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetAssaultInfo(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Arguments alternate int, float, int, float in slots 1 to 4.
            Game.Instance().GetBattlefield().SetAssaultInfo(translator.getAsType<int>(L, 1), translator.getAsType<float>(L, 2),
            translator.getAsType<int>(L, 3), translator.getAsType<float>(L, 4));

            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetBackInfo(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);
            // One int followed by three floats in slots 2 to 4.
            Game.Instance().GetBattlefield().SetBackInfo(translator.getAsType<int>(L, 1), translator.getAsType<float>(L, 2),
            translator.getAsType<float>(L, 3), translator.getAsType<float>(L, 4));

            return 0;
        }

        //设置界面颜色动画
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetColorAnim(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Argument 1 is a bool and argument 2 must convert to a Unity Color through the
            // translator.
            Game.Instance().GetBattlefield().SetColorAnim(translator.getAsType<bool>(L, 1), translator.getAsType<Color>(L, 2));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int ClearBattleInfo(IntPtr L)
        {
            // Takes no arguments and calls the battlefield's Clear.
            Game.Instance().GetBattlefield().Clear();

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int AddFormation(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Six arguments in order: four ints, then two strings.
            Game.Instance().GetBattlefield().AddFormation(translator.getAsType<int>(L, 1),
                translator.getAsType<int>(L, 2), translator.getAsType<int>(L, 3), translator.getAsType<int>(L, 4),
                translator.getAsType<string>(L, 5), translator.getAsType<string>(L, 6));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int AddCSVMilitypeConfig(IntPtr L)
        {
            // Reads twelve positional arguments in the order AddMilitypeInfo expects. The flags
            // are read with 7 as offsetxBackReverse and 8 as offsetxFrontQiReverse, the reverse of
            // the float offsets in 5 (offsetxFrontQi) and 6 (offsetxBack).
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            string prefab;
            translator.GetByType(L, 1, out prefab);

            string effect_attack;
            translator.GetByType(L, 2, out effect_attack);

            string daoguang;
            translator.GetByType(L, 3, out daoguang);

            float daoguang_height;
            translator.GetByType(L, 4, out daoguang_height);
            float offsetxFrontQi;
            translator.GetByType(L, 5, out offsetxFrontQi);

            float offsetxBack;
            translator.GetByType(L, 6, out offsetxBack);

            bool offsetxBackReverse;
            translator.GetByType(L, 7, out offsetxBackReverse);

            bool offsetxFrontQiReverse;
            translator.GetByType(L, 8, out offsetxFrontQiReverse);

            string posEffect;
            translator.GetByType(L, 9, out posEffect);

            string hit_effect;
            translator.GetByType(L, 10, out hit_effect);

            int splatter;
            translator.GetByType(L, 11, out splatter);

            bool attack_scale;
            translator.GetByType(L, 12, out attack_scale);

            // AddMilitypeInfo is static on BattleFormationManager, so this call does not go
            // through Game.Instance().GetBattlefield().
            BattleFormationManager.AddMilitypeInfo(prefab, effect_attack, daoguang, daoguang_height,
                offsetxFrontQi, offsetxBack, offsetxBackReverse, offsetxFrontQiReverse, posEffect, hit_effect, splatter, attack_scale);

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetZhanfa(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Five arguments: int, bool, int, string, float.
            Game.Instance().GetBattlefield().SetZhanfa(translator.getAsType<int>(L, 1), translator.getAsType<bool>(L, 2),
                translator.getAsType<int>(L, 3), translator.getAsType<string>(L, 4), translator.getAsType<float>(L, 5));

            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int GetWarriorCommander(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // The commander comes back typed as object. When it is null, nothing is pushed and 0
            // is returned, so the Lua caller receives nil.
            object war = Game.Instance().GetBattlefield().GetWarriorCommander(translator.getAsType<int>(L, 1));

            if (war == null)
                return 0;

            translator.PushByType<object>(L, war);

            return 1;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorFadeType(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Two ints: the warrior ID and the fade type value, forwarded as plain ints.
            Game.Instance().GetBattlefield().SetWarriorFadeType(translator.getAsType<int>(L, 1), translator.getAsType<int>(L, 2));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int AddWarrior(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // The fourteen arguments are read in order inside the try; 2 is cast to ESIDE and 8 to
            // EMILITYPE. Any exception thrown while reading or adding is handed to
            // translator.throwError, so it is reported to Lua instead of propagating out of the
            // callback.
            try
            {
                Game.Instance().GetBattlefield().GetWarriors().AddWarrior(translator.getAsType<int>(L, 1),
                (ESIDE)translator.getAsType<int>(L, 2), translator.getAsType<float>(L, 3), translator.getAsType<float>(L, 4),
                translator.getAsType<float>(L, 5), translator.getAsType<float>(L, 6), translator.getAsType<int>(L, 7),
                (EMILITYPE)translator.getAsType<int>(L, 8), translator.getAsType<int>(L, 9), translator.getAsType<bool>(L, 10),
                translator.getAsType<int>(L, 11), translator.getAsType<bool>(L, 12), translator.getAsType<string>(L, 13), translator.getAsType<float>(L, 14));
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BeginFight(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Argument 1 is an int passed to the warrior collection's BeginFight.
            Game.Instance().GetBattlefield().GetWarriors().BeginFight(translator.getAsType<int>(L, 1));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BattlePause(IntPtr L)
        {
            // When no battlefield exists the call does nothing; otherwise the warriors and the
            // arrow pool are paused together.
            if(Game.Instance().GetBattlefield() != null)
            {
                Game.Instance().GetBattlefield().GetWarriors().Pause();
                Game.Instance().GetBattlefield().GetArrowPoolScript().Pause();
            }
           
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BattleResume(IntPtr L)
        {
            // Resumes the same two parts that BattlePause pauses: warriors first, then the arrow
            // pool.
            Game.Instance().GetBattlefield().GetWarriors().Resume();
            Game.Instance().GetBattlefield().GetArrowPoolScript().Resume();
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int GetBattleCameraCtrl(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // A null controller yields no results, so Lua gets nil; otherwise the controller
            // object itself is pushed.
            BfCameraController camCtrl = Game.Instance().GetBattlefield().GetCameraCtrl();
            if (camCtrl == null)
                return 0;

            translator.PushByType<BfCameraController>(L, camCtrl);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetWarriorPos(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // The warrior is looked up before any other argument is read, so for an unknown ID
            // arguments 2 to 5 are never read.
            Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(translator.getAsType<int>(L, 1));
            if (war != null)
            {
                float x;
                translator.GetByType<float>(L, 2, out x);

                float z;
                translator.GetByType<float>(L, 3, out z);

                // Height is fixed at 0; only x and z come from Lua.
                Vector3 pos = new Vector3(x, 0, z);

                float eulerX;
                translator.GetByType<float>(L, 4, out eulerX);

                float eulerY;
                translator.GetByType<float>(L, 5, out eulerY);

                // Argument 4 becomes the rotation's x component and argument 5 its z component;
                // the y component passed is always 0.
                war.SetPositionAndRotation(pos, new Vector3(eulerX, 0, eulerY));
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int GetWarriorPos(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(translator.getAsType<int>(L, 1));
            if (war != null)
            {
                // Pushes x and then z, so Lua receives two results in that order and y is dropped.
                // An unknown ID returns no results.
                Vector3 pos = war.GetPos();
                translator.PushByType<float>(L, pos.x);
                translator.PushByType<float>(L, pos.z);

                return 2;
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int GetAllWarriorPos(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            bool isMine;
            translator.GetByType<bool>(L, 1, out isMine);
            float minDis;
            translator.GetByType<float>(L, 2, out minDis);
            float minXOfMap;
            translator.GetByType<float>(L, 3, out minXOfMap);

            // Arguments isMine, minDis and minXOfMap are passed through unchanged to the warrior
            // collection.
            object[] retArry = Game.Instance().GetBattlefield().GetWarriors().GetWarriorsPoses(isMine, minDis, minXOfMap);

            // Each array element is pushed as a separate result, so Lua receives as many values as
            // the array has elements; an empty array yields none.
            for (int i = 0; i < retArry.Length; i++)
                translator.PushByType<object>(L, retArry[i]);

            return retArry.Length;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int InitBattle(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Eight arguments: bool, int, int, bool, three floats, then an int cast to ESIDE.
            Game.Instance().GetBattlefield().InitBattle(translator.getAsType<bool>(L, 1), translator.getAsType<int>(L, 2), 
                translator.getAsType<int>(L, 3), translator.getAsType<bool>(L, 4), translator.getAsType<float>(L, 5),
                translator.getAsType<float>(L, 6), translator.getAsType<float>(L, 7), (ESIDE)translator.getAsType<int>(L, 8));

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int OnBattleStarted(IntPtr L)
        {
            // Takes no arguments and calls the battlefield's OnBattleStarted.
            Game.Instance().GetBattlefield().OnBattleStarted();

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int ReleaseResourceBeforeResultUI(IntPtr L)
        {
            // Calls the battlefield's ReleaseResourceBeforeBattleResultUI; a companion call,
            // ReleaseResourceAfterResultUI, follows below.
            Game.Instance().GetBattlefield().ReleaseResourceBeforeBattleResultUI();

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int ReleaseResourceAfterResultUI(IntPtr L)
        {
            // Calls the battlefield's ReleaseResourceAfterBattleResultUI.
            Game.Instance().GetBattlefield().ReleaseResourceAfterBattleResultUI();

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int IsWarriorInitialized(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Pushes the collection's IsInitialized flag as one boolean result.
            translator.PushByType<bool>(L, Game.Instance().GetBattlefield().GetWarriors().IsInitialized);

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BindCircleToWarrior(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int id;
            translator.GetByType<int>(L, 1, out id);

            GameObject go;
            translator.GetByType<GameObject>(L, 2, out go);
            
            // The GameObject from argument 2 is activated before it is bound to the warrior.
            go.SetActive(true);

            Game.Instance().GetBattlefield().BindCircleToWarrior(id, go);
        
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetBattleNumbers(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Each number entry takes nine slots: GameObject, local y, Animator, trigger name,
            // UILabel, text, then red, green and blue. With 18 arguments, index takes 1 and 10.
            for (int index = 1; index < gtop + 1; index += 9)
            {
                GameObject go;
                translator.GetByType<GameObject>(L, index, out go);

                // A null GameObject skips its whole nine-slot group, including the label text and
                // color.
                if (null == go)
                    continue;
                

                go.SetActive(true);//show the go
               
                // Local x and z are reset to 0; only the height comes from Lua.
                go.transform.localPosition = new Vector3(0, translator.getAsType<float>(L, index + 1), 0);

                Animator ani;
                translator.GetByType<Animator>(L, index + 2, out ani);

                string aniTrigger;
                translator.GetByType<string>(L, index + 3, out aniTrigger);

                // The trigger fires only on an Animator that exists and reports isInitialized.
                // Otherwise a warning is logged and the rest of the group is still applied.
                if (ani != null && ani.isInitialized)
                {
                    ani.SetTrigger(aniTrigger);
                }
                else
                {
                    // The warning names the GameObject's grandparent in the hierarchy, whether the
                    // Animator was null, and the trigger.
                    UnityEngine.Debug.LogWarning("go:" + go.transform.parent.parent.name
                   + "|animator null:" + (ani == null) + "|trigger:" + aniTrigger);
                }
               

                UILabel label;
                translator.GetByType<UILabel>(L, index + 4, out label);
                label.text = translator.getAsType<string>(L, index + 5);

                // Color is built from three floats, so alpha takes the three-argument
                // constructor's value of 1.
                label.color = new Color(translator.getAsType<float>(L, index + 6), translator.getAsType<float>(L, index + 7), translator.getAsType<float>(L, index + 8));

            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetBattleHPBars(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Pairs of (UISprite, fill amount); each fillAmount is set directly from the float.
            for (int index = 1; index < gtop + 1; index += 2)
            {
                translator.getAsType<UISprite>(L, index).fillAmount = translator.getAsType<float>(L, index + 1);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int ShowSkillIndicator(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int warId;
            translator.GetByType<int>(L, 1, out warId);

            // An unknown ID does nothing at all: the indicator is neither moved nor played, and no
            // effect is added.
            Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(warId);
            if (war != null)
            {
                // The warrior's world position is passed through UnityTools.GetUIPosition, and the
                // result becomes the indicator's world position.
                Vector3 parentPos = UnityTools.GetUIPosition(war.GetPos());

                GameObject indicatorObj;
                translator.GetByType<GameObject>(L, 2, out indicatorObj);

                indicatorObj.transform.position = parentPos;

                Animator indicatorAni = indicatorObj.GetComponent<Animator>();

                // Plays the state named by argument 5 from normalized time 0, so a repeated call
                // restarts it. Layer -1 lets the Animator pick the first state with that name.
                indicatorAni.Play(translator.getAsType<string>(L, 5), -1, 0);

                // Also adds the effect named by argument 3 to the warrior, with argument 4 as its
                // float, and the other flags fixed at true, false and 0.
                Game.Instance().GetBattlefield().AddWarriorFx(warId, translator.getAsType<string>(L, 3),
                true, translator.getAsType<float>(L, 4), false,0);
            }

            return 0;
        }
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int HasLogout(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Pushes one boolean result from the SDK singleton's HasLogout.
            translator.PushByType<bool>(L, Singleton<SdkInterface>.Instance().HasLogout());

            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetGroupPosition(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Unlike the other batch loops, index starts at 0 and the slots read are index + 1 to
            // index + 4: GameObject, x, y, z. With eight arguments, index takes 0 and 4.
            for (int index = 0; index < gtop; index += 4)
            {
                GameObject g;
                translator.GetByType<GameObject>(L, index + 1, out g);

                float x;
                translator.GetByType<float>(L, index + 2, out x);

                float y;
                translator.GetByType<float>(L, index + 3, out y);

                float z;
                translator.GetByType<float>(L, index + 4, out z);

                // Sets the world position, unlike SetGroupUIPosition, which sets localPosition.
                g.transform.position = new Vector3(x, y, z);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetGroupUIPosition(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            int gtop = LuaDLL.lua_gettop(L);

            // Groups of three: GameObject, x, y. Local z is always set to 0.
            for (int index = 0; index < gtop; index += 3)
            {
                GameObject g;
                translator.GetByType<GameObject>(L, index + 1, out g);

                float x;
                translator.GetByType<float>(L, index + 2, out x);

                float y;
                translator.GetByType<float>(L, index + 3, out y);

                g.transform.localPosition = new Vector3(x, y, 0);
            }

            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SetUnitFSMEnabled(IntPtr L)
        {
            // When no battlefield exists the argument is never read and nothing changes.
            Battlefield battlefield = Game.Instance().GetBattlefield();
            if (battlefield != null)
            {
                ObjectTranslator translator = ObjectTranslator.FromState(L);
                bool enabled;
                translator.GetByType<bool>(L, 1, out enabled);
                // Writes the battlefield's public field directly rather than through a method.
                battlefield.m_bUnitFSMEnabled = enabled;
            }
            return 0;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int GetBattleWinner(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            // Pushes the winner as one int result.
            translator.PushByType<int>(L, Game.Instance().GetBattlefield().GetWinner());
            return 1;
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int OnFrameEnd(IntPtr L)
        {
            // Takes no arguments and calls the battlefield's OnFrameEnd.
            Game.Instance().GetBattlefield().OnFrameEnd();

            return 0;
        }

        //战报神马的异常处理
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int SendException(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                // Reads an int code, a message string and a byte array, and forwards them to the
                // game's SendBattleException. Failures while reading or sending are reported to
                // Lua through throwError.
                int ret;
                translator.GetByType<int>(L, 1, out ret);
                string message;
                translator.GetByType<string>(L, 2, out message);
                byte[] callStack;
                translator.GetByType<byte[]>(L, 3, out callStack);

                Game.Instance().SendBattleException(ret, message, callStack);

                return 0;
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BattlePreloadFx(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                string fxName;
                // Argument 1 is the effect name handed to the battlefield's PreloadFx.
                translator.GetByType<string>(L, 1, out fxName);

                Game.Instance().GetBattlefield().PreloadFx(fxName);

                return 0;
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int BattleFocusWarriors(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                int gtop = LuaDLL.lua_gettop(L);
                {
                    int warId;
                    bool bFocus;
                    // Argument 1 is a bool applied to every warrior ID in arguments 2 onward. With
                    // only the bool, the loop body never runs.
                    translator.GetByType<bool>(L, 1, out bFocus);
                    for (int i = 2; i < gtop + 1; ++i)
                    {
                        translator.GetByType<int>(L, i, out warId);
                        // Unknown IDs are skipped without stopping the loop.
                        Warrior war = Game.Instance().GetBattlefield().GetWarriors().GetWarriorByGlobalID(warId);
                        if (war != null)
                            war.SetFocusTarget(bFocus);
                    }

                    return 0;
                }
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static public int InitCameraConfig(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                int gtop = LuaDLL.lua_gettop(L);
                int camId;
                // index is post-incremented by every read, so the order of these statements
                // defines the argument layout. Argument 1 is the camera ID and arguments 2 to 40
                // fill the config: 39 floats in all.
                int index = 1;
                translator.GetByType<int>(L, index++, out camId);
                // The config is a fresh instance filled field by field through out arguments. C#
                // accepts out only on fields or variables, not properties, so these members and
                // their vector components must stay fields.
                BfCameraController.CameraConfig config = new BfCameraController.CameraConfig();
                translator.GetByType<float>(L, index++, out config.posInitBuzhen1.x);
                translator.GetByType<float>(L, index++, out config.posInitBuzhen1.y);
                translator.GetByType<float>(L, index++, out config.posInitBuzhen1.z);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen1.x);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen1.y);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen1.z);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen1.x);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen1.y);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen1.z);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen1.x);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen1.y);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen1.z);

                translator.GetByType<float>(L, index++, out config.posInitBuzhen2.x);
                translator.GetByType<float>(L, index++, out config.posInitBuzhen2.y);
                translator.GetByType<float>(L, index++, out config.posInitBuzhen2.z);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen2.x);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen2.y);
                translator.GetByType<float>(L, index++, out config.rotInitBuzhen2.z);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen2.x);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen2.y);
                translator.GetByType<float>(L, index++, out config.posFinalBuzhen2.z);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen2.x);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen2.y);
                translator.GetByType<float>(L, index++, out config.rotFinalBuzhen2.z);

                translator.GetByType<float>(L, index++, out config.rotAngle.x);
                translator.GetByType<float>(L, index++, out config.rotAngle.y);
                translator.GetByType<float>(L, index++, out config.rotAngle.z);
                translator.GetByType<float>(L, index++, out config.xMaxInWorld);
                translator.GetByType<float>(L, index++, out config.zMaxInWorld);
                translator.GetByType<float>(L, index++, out config.xMaxBuzhen);
                translator.GetByType<float>(L, index++, out config.zMaxBuzhen);
                translator.GetByType<float>(L, index++, out config.durationBuzhen);
                translator.GetByType<float>(L, index++, out config.camHeight);
                translator.GetByType<float>(L, index++, out config.camFocusHeight);
                translator.GetByType<float>(L, index++, out config.buzhenOffsetPerTroopX);
                translator.GetByType<float>(L, index++, out config.buzhenOffsetPerTroopZ);

                translator.GetByType<float>(L, index++, out config.idleRot);
                translator.GetByType<float>(L, index++, out config.fovBuzhen);
                translator.GetByType<float>(L, index++, out config.fov);

                // InitConfig is static on BfCameraController and keyed by camId, so it does not
                // depend on a battlefield existing.
                BfCameraController.InitConfig(camId, config);

                return 0;
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }
        }

        //设置箭面的uv
        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetArrowUVs(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                int gtop = LuaDLL.lua_gettop(L);
                {
                    int id;
                    float left_bottom_u, left_bottom_v, right_bottom_u, right_bottom_v, left_top_u, left_top_v, right_top_u, right_top_v;
                    // Each arrow UV entry takes nine slots: an ID followed by eight floats, giving
                    // four corners as (u, v). With 18 arguments, i takes 1 and 10.
                    for (int i = 1; i <= gtop; i += 9)
                    {
                        translator.GetByType<int>(L, i, out id);
                        translator.GetByType<float>(L, i + 1, out left_bottom_u);
                        translator.GetByType<float>(L, i + 2, out left_bottom_v);
                        translator.GetByType<float>(L, i + 3, out right_bottom_u);
                        translator.GetByType<float>(L, i + 4, out right_bottom_v);
                        translator.GetByType<float>(L, i + 5, out left_top_u);
                        translator.GetByType<float>(L, i + 6, out left_top_v);
                        translator.GetByType<float>(L, i + 7, out right_top_u);
                        translator.GetByType<float>(L, i + 8, out right_top_v);
                        // Three corners are passed as Vector2 values, while the right-top corner's
                        // u and v are passed as two separate floats.
                        Geometries.ArrowManager.AddUV(id, new Vector2(left_bottom_u, left_bottom_v), new Vector2(right_bottom_u, right_bottom_v), new Vector2(left_top_u, left_top_v), right_top_u, right_top_v);
                    }
                }
                return 0;
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }
        }

        [MonoPInvokeCallback(typeof(LuaCSFunction))]
        static int SetArrowTex(IntPtr L)
        {
            ObjectTranslator translator = ObjectTranslator.FromState(L);

            try
            {
                string row_name;
                // Three arguments in order: row name, texture path and an int count, all forwarded
                // to the static ArrowManager.SetArrowTex.
                translator.GetByType(L, 1, out row_name);
                string texture_path;
                translator.GetByType(L, 2, out texture_path);
                int count;
                translator.GetByType(L, 3, out count);

                Geometries.ArrowManager.SetArrowTex(row_name, texture_path, count);
            }
            catch (Exception e)
            {
                translator.throwError(L, e);
                return 0;
            }

            return 0;
        }
        #endregion 战场

        /// <summary>
        /// Registers every exported function with the given Lua state through LuaStatic.addMember.
        /// A callback left out of this list cannot be called from Lua even though it is defined
        /// above, and Reg must run on a state before scripts use these names.
        /// </summary>
        public static void Reg(IntPtr L)
        {
            LuaStatic.addMember(L, SetWarriorAction);
            LuaStatic.addMember(L, SetWarriorGoTo);
            LuaStatic.addMember(L, SetHand2HandTarget);
            LuaStatic.addMember(L, SetShotTarget);
            LuaStatic.addMember(L, SetWarriorsHP);
            LuaStatic.addMember(L, SetTuJi);
            LuaStatic.addMember(L, SetYingJi);
            LuaStatic.addMember(L, SetWarriorsAction);
            LuaStatic.addMember(L, SetWarriorsActionAudio);
            LuaStatic.addMember(L, CloseAllWarriorActionAudio);
            LuaStatic.addMember(L, SetAllWarriorActionAudioVolume);
            LuaStatic.addMember(L, SetWarriorsGoTo);
            LuaStatic.addMember(L, SetHand2HandTargets);
            LuaStatic.addMember(L, SetShotTargets);
            LuaStatic.addMember(L, SetTuJis);
            LuaStatic.addMember(L, SetYingJis);
            LuaStatic.addMember(L, SetBattleNumbers);
            LuaStatic.addMember(L, SetBattleHPBars);
            LuaStatic.addMember(L, AddWarriorFx);
            LuaStatic.addMember(L, AddCWFx);
            LuaStatic.addMember(L, RemoveWarriorFx);
            LuaStatic.addMember(L, SetCastingSkillInfo);
            LuaStatic.addMember(L, SetAssaultInfo);
            LuaStatic.addMember(L, SetBackInfo);
            LuaStatic.addMember(L, SetColorAnim);
            LuaStatic.addMember(L, ClearBattleInfo);
            LuaStatic.addMember(L, AddFormation);
            LuaStatic.addMember(L, AddCSVMilitypeConfig);
            LuaStatic.addMember(L, SetZhanfa);
            LuaStatic.addMember(L, GetWarriorCommander);
            LuaStatic.addMember(L, SetWarriorFadeType);
            LuaStatic.addMember(L, AddWarrior);
            LuaStatic.addMember(L, BeginFight);
            LuaStatic.addMember(L, BattlePause);
            LuaStatic.addMember(L, BattleResume);
            LuaStatic.addMember(L, GetBattleCameraCtrl);
            LuaStatic.addMember(L, SetWarriorPos);
            LuaStatic.addMember(L, GetWarriorPos);
            LuaStatic.addMember(L, GetAllWarriorPos);
            LuaStatic.addMember(L, InitBattle);
            LuaStatic.addMember(L, OnBattleStarted);
            LuaStatic.addMember(L, IsWarriorInitialized);
            LuaStatic.addMember(L, BindCircleToWarrior);
            LuaStatic.addMember(L, ShowSkillIndicator);
            LuaStatic.addMember(L, HasLogout);
            LuaStatic.addMember(L, ReleaseResourceBeforeResultUI);
            LuaStatic.addMember(L, ReleaseResourceAfterResultUI);
            LuaStatic.addMember(L, SetGroupUIPosition);
            LuaStatic.addMember(L, SetGroupPosition);
            LuaStatic.addMember(L, SetUnitFSMEnabled);
            LuaStatic.addMember(L, GetBattleWinner);
            LuaStatic.addMember(L, OnFrameEnd);
            LuaStatic.addMember(L, SendException);
            LuaStatic.addMember(L, BattlePreloadFx);
            LuaStatic.addMember(L, BattleFocusWarriors);
            LuaStatic.addMember(L, InitCameraConfig);
            LuaStatic.addMember(L, SetArrowUVs);
            LuaStatic.addMember(L, SetArrowTex);

        }
    }
}
