/*
 * Holds a fixed table of in-game tip messages, each paired with integer lists that tie it to areas
 * or to specific id numbers, plus optional raid and cover flags. All data lives in one static
 * array built when the class is first used, and nothing in the class filters or selects from it.
 * Every entry supplies eneset, town and area as empty or filled arrays and never leaves them null,
 * so code reading the table can loop over them without null checks. Each text is one string with a
 * tagged heading and body lines.
 */
using UnityEngine;

/// <summary>
/// Has no instance members or methods, only the shared array, so it is never instantiated to reach
/// the data. Any choice of which tip to show depends on code that reads _data. Entries are
/// identified only by their position in the array, so inserting, removing or reordering one shifts
/// the index of every entry after it. Adding a tip at the end keeps existing positions stable.
/// Grouping comments inside the array are written in Japanese while tip texts are Chinese, and they
/// mark themed runs of entries without affecting the data.
/// </summary>
public class TipsText
{
    public static readonly sTipsInfo[] _data = new sTipsInfo[]
    {
        //味方 
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【让队长去帮助大家！】[-]\n主队的队长角色，\n前往其他队伍助阵的话！\n可获得友情币做为谢礼！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【强化武器！】[-]\n在合成时使用武器强化卡片，\n不但可以提高武器的威力！\n一次使用多张的话，成功率可以提高哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【使武器进化！】[-]\n在合成时使用武器进化卡片，\n武器将进化为威力更强的武器！\n还会获得新的技能！？"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【合成奖励】[-]\n进行合成时，基础卡片与素材为\n相同职业类型时，会获得额外的经验！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【好友增加好事不断！】[-]\n选择协助者时，\n只有好友能使用必杀技！\n不断地增加好友吧！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【以友情币换取卡片】[-]\n友情币可在进行任务中\n取得。"},

        //魔神コイン
            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【以精灵石将魂力全部恢复！】[-]\n使用精灵石的话，\n魂力会完全恢复哦。\n在快要击败魔神的时候使用吧！"},
            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【以魔神币来抽卡！】[-]\n在与魔神战斗之时，\n收集魔神币来抽魔神卡吧！\n还有机会邂逅超稀有的伙伴哦！？"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【在自由任务中取得宝物！】[-]\n在自由任务中，打开所有的宝箱\n时，都能获得额外奖励哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【进行角色任务！】[-]\n体验与伙伴间的故事，加深羁绊的话，\n能使新能力觉醒！？"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【进行角色任务！】[-]\n按下队伍栏里的info键，\n就能看到伙伴的信息。\n确认角色任务的条件！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【挑战每日任务！】[-]\n取得每日任务的宝箱后，\n就能在戒指交换所使用，\n换取幸运戒指！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【挑战每日任务！】[-]\n挑战每日任务过关后，\n便可获得强化素材！"},
        //チュートリアル１
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【带着协助者同行】[-]\n别队的队长会来助阵哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1 }, text = "[FF0000]【关于最终防线】[-]\n敌人抵达最右边的最终防线时，\n游戏就会结束。" },

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1 }, text = "[FF0000]【关于法珠】[-]\n使用必杀技时将消耗哪种颜色的法珠，\n是视职业而定的。"},

        //チュートリアル2
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【我将前去支援！】[-]\n首领出现的WAVE中，\n我将携带法珠前去支援！"},
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【用好必杀连锁！】[-]\n使用必杀技后，再使用别的角色的\n技能时，会发生必杀连锁！\n会提高必杀技的威力哦！"},
        
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【倍速按键流畅进攻！】[-]\n战斗中，点击画面右上的倍速按键，\n可加快战斗速度哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【检查必杀技的范围！】[-]\n点击必杀技键旁边的范围键\n时，就能看见必杀技的范围哦。"},
        //チュートリアル3
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【以时间奖励为目标！】[-]\n战斗的时间越短，\n获得的金币奖励越多！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【以无人阵亡奖励为目标！】[-]\n战斗时，直至最后无一人\n阵亡的话，就能获得额外的金币！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【以必杀技奖励为目标！】[-]\n以必杀技打倒最后的敌人时，\n就能获得较多的金币奖励！"},
        //出现職業の特性
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【让战士去接近敌人！】[-]\n战士擅长近身作战。即使是持盾的敌人，\n战士接近的话也能将其压制哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【善用骑士的盾！】[-]\n骑士可用盾防御来自远方的攻击。\n用于保护牧师或HP较少的伙伴！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【用弓箭手/魔法师从远方攻击！】[-]\n可从远距离攻击。\n单方面攻击无防备的敌人！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【让牧师来恢复！】[-]\n牧师可让附近的伙伴恢复。\n恢复的HP量视ATK值而定，\nATK值越大恢复越多！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【注意战士的弱点！】[-]\n战士会受到单方面的\n远距离攻击，所以必须小心。"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【注意骑士的弱点！】[-]\n相较于战士，近身作战时的攻击力较低。\n近身作战时，让别的伙伴来支援吧。"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【注意弓箭手/魔法师的弱点！】[-]\n弓箭手与魔法师不擅长近身作战。\n让战士或骑士来守护吧！"},
        //出現敵の特性
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【如何打倒持斧头的敌人......】[-]\n持斧头的敌人，攻击力较高，\n以弓或魔法打倒较佳！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【如何打倒持盾的敌人......】[-]\n敌人的盾，可抵抗弓或魔法。\n用战士类型的角色就能一鼓作气地打倒吧！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【如何对付使用弓或魔法的敌人......】[-]\n敌人的弓或魔法，可以用骑士类型的\n角色所持的盾来防御！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【注意敌人的牧师！】[-]\n敌人中有牧师时，会使HP\n恢复。一经发现，\n要立即打倒他！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【注意跳舞的敌人！】[-]\n敌人中有舞者时，敌方的\n攻击力和防御力会变强。\n一经发现，要立即打倒他！"},
            //出現敵キャラ
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【骸骨兵】[-]\n黑之军团中，属于最底层的阶级，\n任何地方都会出现的魔物。"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【哥布林】[-]\n一直困扰着人类的邪恶魔物，\n最近投靠了黑之军团。\n要注意他狡猾的行动！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3 }, text = "[FF0000]【砂漠的蜥蜴人】[-]\n蜥蜴般的魔物。\n非绿色类型的较普通的要\n强，但似乎有弱点！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 4 }, text = "[FF0000]【精灵岛的树人】[-]\n像树木般的魔物。\n因为是木头，所以不耐火焰！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【注意龙！】[-]\n会以龙之吐息和龙尾对\n全体进行攻击！要注意HP！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【注意魔像！】[-]\n动作虽然迟缓，但攻击时\n的威力甚高！"},
        // BOSSの特長
            //出現ボス
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【注意首领的能力！】[-]\n首领当中，会有提高敌人\n整体攻击力的家伙哦！\n首先要减少敌人的数量！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【泣意首领的治愈！】[-]\n首领当中，会有能恢复全体血量\n的难缠家伙哦！\n首先要打倒较弱的敌人！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【注意首领的必杀技！】[-]\n会有使用强力的技能或魔法，\n造成极高伤害的首领哦！\u3000\n首领战中，要特别注意HP！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 5 }, text = "[FF0000]【炎属性的弱点是冰】[-]\n红色的敌人具有炎属性。\n发动冰属性攻击较为有效！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 4, 5 }, text = "[FF0000]【冰属性的弱点是炎】[-]\n蓝色的敌人具有冰属性。\n发动炎属性攻击较为有效！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 5 }, text = "[FF0000]【注意炎耐性的敌人】[-]\n红色的敌人，具有炎耐性。\n发动炎属性的攻击会没有效果！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 4, 5 }, text = "[FF0000]【注意冰耐性的敌人】[-]\n蓝色的敌人，具有冰耐性。\n发动冰属性的攻击会没有效果！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 5 }, text = "[FF0000]【进化炎属性武器】[-]\n游戏中存在炎属性的武器哦。\n在与冰属性的敌人作战时使用吧！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 4, 5 }, text = "[FF0000]【进化冰属性武器】[-]\n游戏中存在冰属性的武器哦。\n在与炎属性的敌人作战时使用吧！"},
        
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 5 }, text = "[FF0000]【活用炎耐性！】[-]\n红色的敌人会发动炎属性攻击。\n具有炎耐性的话，伤害减半！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 4, 5 }, text = "[FF0000]【活用冰耐性！】[-]\n蓝色的敌人会发动冰属性的攻击。\n具有冰属性的话，伤害减半！"},
        //異常ステータス
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【留心中毒状态！】[-]\n变为中毒状态后，会逐渐受到伤害\n。"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3, 4, 5, 6 }, text = "[FF0000]【留心缓速状态！】[-]\n变为缓速状态后，会变得疲累\n移动速度也会变慢。\n重视移动速度的战士要特别小心！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3, 4, 5, 6 }, text = "[FF0000]【留心暗盲状态！】[-]\n变为暗盲状态后，将无法发动弓或魔法之类的\n远距离攻击！\n要小心哦！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3, 4, 5, 6 }, text = "[FF0000]【留心白骨化状态！】[-]\n受到可怕的咒术影响身体会改变模样，\n攻击力和防御力也都会随之下降！"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【治疗状态异常！】[-]\n牧师类型的伙伴当中，会有\n能治疗异常状态的伙伴哦！\n有困难时不妨换个伙伴看看！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【牧师好棒！】[-]\n也有能治愈中毒等\n异常状态的牧师哦。"},

        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【让敌人呈现中毒状态！】[-]\n中毒后将无视防御力，\n逐渐给予敌人伤害。\n对付防御力或HP高的敌人相当有效！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3, 4, 5, 6 }, text = "[FF0000]【让敌人呈现缓速状态！】[-]\n让擅长近身作战的敌人，\n呈现缓速状态，阻止他的脚步，\n从远距离发动攻击！"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3, 4, 5, 6 }, text = "[FF0000]【让敌人呈现暗盲状态！】[-]\n呈现暗盲状态时，就无法发动远距离攻击\n了。对付弓箭手或魔法师的\n敌人相当有效！"},

        //魔神コイン
        new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【魔神来袭！】[-]\n无法在限定时间内打倒魔神的话，\n魔神就会逃走哟。"},

            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【提出救援请求要求协助！】[-]\n提出救援请求的话，说不定会\n有好友来打倒你没能打倒的魔神！？"},
            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【得到发现击破报酬】[-]\n击败发现的魔神时，\n会视次数获得报酬！即使\n是好友击败的也可以获得！"},
            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【得到参加者报酬】[-]\n接受好友的救援请求的话，\n击败时可获得魔神币！"},
            new sTipsInfo() { raid = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【致命一击获得宝箱！】[-]\n击倒魔神时的宝箱当中，\n很可能放有丰厚的报酬！？"},
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【使用全体攻击！】[-]\n存在一次即可攻击所有敌人的\n必杀技哦，敌人数量太多时可以施放！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【使用贯穿攻击！】[-]\n整排敌人一起杀过来时，\n以贯穿必杀技一口气打倒吧！"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【使用舞蹈或歌声！】[-]\n在一定时间内，持续发挥效果\n的强力必杀技！但在技能发动时，会处在\n唱歌状态无法行动，要注意哦！"},
                new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【确认必杀技的效果！】[-]\n必杀技当中，有能够让敌人陷入中毒等异常状态\n的招数哦！"},
                new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【强大的攻击以屏障防御！】[-]\n能降低伤害、以及无力化的\n必杀技！\n即使强力的攻击也能抵挡！"},
                new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【活用恢复必杀技！】[-]\n恢复技能也有各种类型。\n视敌人的种类使用吧！"},

        //組み合わせ
        new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2, 3, 4, 5, 6 }, text = "[FF0000]【组合后更强！】[-]\n即使与强敌战斗，也能通过必杀技\n组合，有效地迎战。"},

        new sTipsInfo() { text = "[FF0000]【关于黑之军团】[-]\n随时随地可能出现的黑色魔物群。\n其真正出处，仍还是个谜。",
            eneset = new int[]{ 2100013 }, town = new int[0], area = new int[]{ 1 }},
        new sTipsInfo() { text = "[FF0000]【关于区域】[-]\n朝着敌方移动的话，\n就可以攻进敌阵！",
            eneset = new int[]{ 2100012 }, town = new int[0], area = new int[0]},

        new sTipsInfo() { text = "[FF0000]【试着自由的战斗】[-]\n与新伙伴一起作战看看！", eneset = new int[]{ 2100021 }, town = new int[0], area = new int[0]},

        new sTipsInfo() { text = "[FF0000]【可以重新阅读剧情】[-]\n按下Log键，可以重新阅读，\n可在「菜单」中选择。", eneset = new int[]{ 2101011 }, town = new int[0], area = new int[]{ 1 }},
        new sTipsInfo() { text = "[FF0000]【宝箱有种类之分】[-]\n有木箱、银箱、金箱三种类型。\n外表越华丽内容越豪华！", eneset = new int[]{ 2101012 }, town = new int[0], area = new int[]{ 1 }},

        new sTipsInfo() { text = "[FF0000]【任务会消耗AP】[-]\nAP消耗量显示在任务一览中。\nAP可用精灵石或时间来恢复。", eneset = new int[]{ 2101021 }, town = new int[0], area = new int[]{ 1 }, },
        new sTipsInfo() { text = "[FF0000]【留心队伍COST】[-]\n超过队伍的COST，就无法组织队伍。\n要考虑最佳组合哦！", eneset = new int[]{ 2101022 }, town = new int[0], area = new int[]{ 1 }, },

        new sTipsInfo() { text = "[FF0000]【选择好友担任协助者！】[-]\n选择好友担任协助者的话，\n就能使用必杀技。", eneset = new int[]{ 2150001 }, town = new int[0], area = new int[]{ 1 } },

        new sTipsInfo() { cover = true, text = "[FF0000]【注意首领！】[-]\n敌人之中，有着强大的首领哦。\n我也来帮忙，所以加油打倒他吧！", eneset = new int[]{ 2150002 }, town = new int[0], area = new int[0]},
            //MAPエリアについて
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1 }, text = "[FF0000]【关于圣王国】[-]\n位于大陆中心的人类王国。\n虽然是这片大陆上最大的国家，\n但正受到黑之军团的侵略"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1 }, text = "[FF0000]【关于副都】[-]\n圣王国的主要都市，聚集\n了众多从王都逃出来的商人与公会，\n从而成为与黑之军团战斗的最前线"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1 }, text = "[FF0000]【关于圣都】[-]\n圣王国的主要都市，是王国最古老的都市，\n有着大神殿等重要建筑物，\n目前由圣骑士团保护着"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2 }, text = "[FF0000]【关于贤者之塔】[-]\n魔法师聚集的学术都市。\n有着各种研究机构和学校，\n自成一个独立势力"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2 }, text = "[FF0000]【关于三贤者】[-]\n统率塔的魔法师们，是\n冠以“生命”、“力量”、“黄金”之名的\n三位伟大贤者......的样子"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 2 }, text = "[FF0000]【关于迷宫山脉】[-]\n位于大陆南部受到冰雪封闭的山脉。\n其地下是大片迷宫，\n住着土妖精和火妖精"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 3 }, text = "[FF0000]【关于沙漠之湖都】[-]\n砂漠之民所居住的绿洲都市群，\n散落着古老遗迹"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 4 }, text = "[FF0000]【关于精灵岛】[-]\n森林妖精们所居住的封闭岛屿，\n中心为世界树，自古以来\n就是这片大陆的象征"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 5 }, text = "[FF0000]【炎之九领】[-]\n鬼族们生活在九座火山之下，\n是弱肉强食的国度。直到不久前，\n还与其他种族发生过严重的纷争"},
            new sTipsInfo() { eneset = new int[0], town = new int[0], area = new int[]{ 1, 6 }, text = "[FF0000]【关于王都】[-]\n本来是作为圣王国首都的城市。\n目前被黑之军团\n占领了"},
        //新機能紹介
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【可组织多个队伍！】[-]\n最多可以组织5队！\n准备多个出击团队，\n便于展开多彩多姿的战略！"},

        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【进军！】[-]\n以最后的据点为目标前进。\n前进越多，获得的战功越多！"},
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【提升战功！】[-]\n赢得战斗，即能提升战功。\n战功提升，会有很多好处哦！"},
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【进军机会！】[-]\n能获得更多\n战功的机会！\n不过要注意时间限制！"},
        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[0], text = "[FF0000]【延长进军机会的时间！？】[-]\n超体力之果是恢复AP\n与延长进军机会的\n时间的奇异宝物哦！"},

        new sTipsInfo() { cover = true, eneset = new int[0], town = new int[0], area = new int[]{ 1, 2, 3, 4, 5, 6 }, text = "[FF0000]【关于自动战斗！】[-]\n角色等级达到10级可以开启自\n动战斗功能。\n为了自动战斗而努力吧！"},
    };                 
}
