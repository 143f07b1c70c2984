/*
 * Tracks each VIP guest's token collection and check-in progress as a bit mask plus counters,
 * saves it as one delimited string, and animates token collection through a card and a splash
 * screen. Other systems reach it through the Messenger events registered in Awake. Spawn requests
 * pick a guest and a token index, then launch a floater whose metadata carries "key.index".
 * Clicking a floater queues a CollectingToken; DoQueue shows one token at a time and hands it to
 * Bloop when it completes the set, or to CollectRoutine otherwise, and each path ends by running
 * DoQueue again. Luggage check-ins go through CloseVip and EndVipProgress, which share the same
 * card, queue and currentToken busy flag, and ProgressDict builds and loads the progress table on
 * first access.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

public class Guestbook : MonoBehaviour
{
    public GuestbookCard card;

    public Transform center, offscreen;
    public GuestbookSplash splash;
    public VipLevelsAsset vipLevels;

    /// <summary>
    /// One pending collection in tokenQueue. Entries built by CloseVip only set isVipLevel, so
    /// their prog is null and WillBeComplete reports false.
    /// </summary>
    public class CollectingToken
    {
        public int index;
        public string monster;
        public FloatToUI floater;
        public Progress prog;
        public bool isVipLevel;

        public bool WillBeComplete
        {
            get
            {
                if (prog != null)
                {
                    return prog.WillBeComplete(index);
                }
                return false;
            }
        }
    }

    /// <summary>
    /// Per-guest state. Bit i of mask marks token i as collected, so with vip.tokens = 5 the set is
    /// complete when the low five bits are all set.
    /// </summary>
    public class Progress
    {
        List<RequirementsData> requirements;

        public MonsterData monster;
        public VipData vip;

        public int mask;
        public int checkIns;
        public bool paidToLevelUp;
        public int duplicates;
        public string faveMeal;
        public bool seenLevelUp;

        /// <summary>
        /// goal has one bit per token: tokens = 4 gives (1 &lt;&lt; 4) - 1 = 15 (binary 1111). Bits
        /// above the goal are ignored by the AND.
        /// </summary>
        bool Complete(int _mask)
        {
            var goal = (1 << vip.tokens) - 1;
            return (_mask & goal) == goal;
        }

        public bool IsComplete
        {
            get { return Complete(mask); }
        }

        public void Set(int index)
        {
            // The index is reduced to 0..31 by the 0x1F mask before shifting, so index 33 sets bit
            // 1.
            mask |= 1 << (index & 0x1F);
        }

        public bool IsSet(int index)
        {
            return (mask & (1 << index)) != 0;
        }

        public int TokensCollected
        {
            get
            {
                return Utils.CountBitsSet(mask);
            }
        }

        public int TotalTokens
        {
            get
            {
                return vip.tokens;
            }
        }

        /// <summary>
        /// Tests only newly finishing a set. An already complete guest returns false even when
        /// index is unset. Example: tokens 4, mask 1011, index 2 gives 1111, so the result is true.
        /// </summary>
        public bool WillBeComplete(int index)
        {
            if (Complete(mask)) return false;

            int future = mask | (1 << index);
            return Complete(future);
        }

        public List<RequirementsData> Requirements
        {
            get
            {
                // The field is assigned before SaveGuestbook is broadcast, so the nested Save
                // reads this list instead of generating it again.
                if (requirements == null)
                {
                    VipLevel level = Messenger.Request<VipLevel, string>("GetVipLevel", monster.key);
                    requirements = VipInfo.GetRequirementsForVip(this, level);
                    Messenger.Broadcast("SaveGuestbook");
                }
                return requirements;
            }

            set { requirements = value; }
        }
    }

    /// <summary>
    /// Every event this component serves is registered here, and each name is passed to
    /// MarkAsPermanent. The queue lists are also created here, before any handler can add to them.
    /// </summary>
    void Awake()
    {
        Messenger.AddListener<Progress, string>("GetGuestbookProgress", GetProgress);

        Messenger.AddListener<GameObject>("SpawnRandomGuestbookToken", SpawnRandomToken);
        Messenger.AddListener<GameObject>("SpawnNextGuestbookToken", SpawnNextToken);
        Messenger.AddListener<string, GameObject>("SpawnGuestbookTokenForMonster", SpawnRandomTokenForMonster);

        Messenger.AddListener<IEnumerable<MonsterData>>("GetCompletedVips", GetCompletedVips);
        Messenger.AddListener<Progress>("GetRandomVipToken", GetRandomToken);

        // ClearProgress drops the loaded table, so the next ProgressDict access rebuilds it from
        // the saved string.
        Messenger.AddListener("Reconnecting", ClearProgress);
        Messenger.AddListener<HotelMonster>("VipLuggageCheckedIn", OnCheckedIn);

        Messenger.AddListener<VipLevel, string>("GetVipLevel", GetVipLevel);
        Messenger.AddListener<bool>("CanAnyVipLevelUp", CanAnyVipLevelUp);
        Messenger.AddListener<bool, string>("CanVipLevelUp", CanLevelUp);

        Messenger.AddListener("SaveGuestbook", Save);

        Messenger.AddListener<Guestbook>("GetGuestbook", Get);
        Messenger.MarkAsPermanent("GetGuestbook");

        Messenger.MarkAsPermanent("SpawnNextGuestbookToken");
        Messenger.MarkAsPermanent("GetGuestbookProgress");
        Messenger.MarkAsPermanent("GetRandomVipToken");
        Messenger.MarkAsPermanent("SpawnRandomGuestbookToken");
        Messenger.MarkAsPermanent("SpawnGuestbookTokenForMonster");
        Messenger.MarkAsPermanent("GetCompletedVips");
        Messenger.MarkAsPermanent("Reconnecting");
        Messenger.MarkAsPermanent("VipLuggageCheckedIn");
        Messenger.MarkAsPermanent("GetVipLevel");
        Messenger.MarkAsPermanent("SaveGuestbook");

        Messenger.MarkAsPermanent("CanAnyVipLevelUp");
        Messenger.MarkAsPermanent("CanVipLevelUp");

        tokenQueue = new List<CollectingToken>();
        checkinMonsters = new List<HotelMonster>();
        card.gameObject.SetActive(false);
    }

    Guestbook Get()
    {
        return this;
    }

    void OnLevelWasLoaded(int a)
    {
    }

    /// <summary>
    /// The monster is queued here and later consumed in order by EndVipProgress, unless CloseVip
    /// finds it cannot advance and removes it.
    /// </summary>
    void OnCheckedIn(HotelMonster monster)
    {
        checkinMonsters.Add(monster);
        CloseVip(monster);
    }
    
    /// <summary>
    /// True only when the check-in count sits exactly on a level's threshold, that level is above
    /// the first one (index &gt; 0), and the level-up has not been paid for. ProgressDict[key]
    /// throws for unknown keys.
    /// </summary>
    public bool CanLevelUp(string key)
    {
        Progress p = ProgressDict[key];
        VipLevel level = vipLevels.GetLevelForCheckins(p.checkIns);
        if (p.checkIns == level.checkins && !p.paidToLevelUp && level.index > 0)
        {
            return true;
        }

        return false;
    }

    public bool CanAnyVipLevelUp()
    {
        foreach (var p in ProgressDict.Values)
        {
            VipLevel level = vipLevels.GetLevelForCheckins(p.checkIns);
            if (p.checkIns == level.checkins && !p.paidToLevelUp && level.index > 0)
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// While a level-up is pending (the same test as CanLevelUp), the previous level is returned,
    /// so a guest does not count as the new level until it is paid for.
    /// </summary>
    public VipLevel GetVipLevel(string key)
    {
        Progress p = ProgressDict[key];
        VipLevel level = vipLevels.GetLevelForCheckins(p.checkIns);
        if (p.checkIns == level.checkins && !p.paidToLevelUp && level.index > 0)
        {
            return vipLevels.levels[level.index - 1];
        }
        return level;
    }

    void ClearProgress()
    {
        progress = null;
    }

    /// <summary>
    /// Unlike the indexer used elsewhere, this returns null with a warning for a key that has no
    /// progress.
    /// </summary>
    public Progress GetProgress(string monster)
    {
        if (ProgressDict.ContainsKey(monster))
        {
            return ProgressDict[monster];
        }
        else
        {
            DisableLogging.Logger.LogWarning(string.Format("Guestbook::GetProgress could not find progress for {0}", monster));
        }
        return null;
    }

    public IEnumerable<Progress> GetProgressByRarity(string rarity)
    {
        return ProgressDict.Where(p => p.Value.monster.rarity == rarity).Select(p => p.Value);
    }

    public bool CanRarityLevelUp(string rarity)
    {
        return ProgressDict.Where(p => p.Value.monster.rarity == rarity).Any(pair =>
        {
            VipLevel level = vipLevels.GetLevelForCheckins(pair.Value.checkIns);
            if (pair.Value.checkIns == level.checkins && !pair.Value.paidToLevelUp && level.index > 0)
            {
                return true;
            }
            return false;
        });
    }

    /// <summary>
    /// Each guest becomes
    /// key|maskHex|checkIns|duplicates|Y/N|type-param&amp;type-param|faveMeal|Y/N, and records are
    /// joined by commas. For example, mask 11 with no requirements writes "B" and an empty
    /// requirements field. Values that contain these separators would not read back correctly in
    /// ProgressDict.
    /// </summary>
    public void Save()
    {
        System.Text.StringBuilder data = new System.Text.StringBuilder();

        foreach (var p in progress)
        {
            data.AppendFormat("{0}|{1}|{2}|{3}|{4}|", p.Key, p.Value.mask.ToString("X"), p.Value.checkIns, p.Value.duplicates, (p.Value.paidToLevelUp ? "Y" : "N"));
            // Reading Requirements may generate missing lists on the spot. The trailing '&' is
            // trimmed only when at least one requirement was written.
            if (p.Value.Requirements.Count > 0)
            {
                foreach (var r in p.Value.Requirements)
                {
                    data.AppendFormat("{0}-{1}&", r.type, r.parameter);
                }
                data.Length--;
            }

            data.Append("|");
            data.AppendFormat("{0}|{1},", p.Value.faveMeal, (p.Value.seenLevelUp ? "Y" : "N"));
        }

        // Removes the comma after the last record.
        data.Length--;

        Messenger.Broadcast<string, string>("SetString", "Guestbook", data.ToString());
    }

    IEnumerable<MonsterData> GetCompletedVips()
    {
        return ProgressDict.Values.Where(v => v.IsComplete).Select(p => p.monster);
    }

    /// <summary>
    /// Picks among guests whose vip.minTokenLevel is at or below the player level. Incomplete
    /// guests are preferred, and already complete guests are chosen only when every eligible guest
    /// is complete.
    /// </summary>
    string GetRandomMonster()
    {
        int level = Messenger.Request<int>("Get_Level");

        var matches = ProgressDict.Where(p => level >= p.Value.vip.minTokenLevel && !p.Value.IsComplete);
        if (!matches.Any())
        {
            matches = ProgressDict.Where(p => level >= p.Value.vip.minTokenLevel);
        }

        string vk = Utils.GetRandom(matches.ToList()).Key;
        return vk;
    }

    void SpawnRandomToken(GameObject origin)
    {
        string monster = GetRandomMonster();
        SpawnRandomTokenForMonster(monster, origin);
    }

    void SpawnNextToken(GameObject origin)
    {
        string monster = GetRandomMonster();
        SpawnNextTokenForMonster(monster, origin);
    }

    /// <summary>
    /// Spawns the lowest unset token index, for example index 1 when mask is 101. A complete guest
    /// spawns nothing.
    /// </summary>
    void SpawnNextTokenForMonster(string monster, GameObject origin)
    {
        Progress prog = ProgressDict[monster];
        if (!prog.IsComplete)
        {
            for (int i = 0; i < prog.TotalTokens; i++)
            {
                if (!prog.IsSet(i))
                {
                    SpawnToken(monster, i, origin);
                    break;
                }
            }
        }
    }

    /// <summary>
    /// The duplicate counter persists in the save. Starting from 0, the first four repeat draws
    /// still spawn duplicates; the fifth raises the counter to 5, above MAX_CONSECUTIVE_DUPLICATES,
    /// so the next unset token spawns instead and the counter resets. Any fresh draw also resets
    /// it.
    /// </summary>
    void SpawnRandomTokenForMonster(string monster, GameObject origin)
    {
        Progress prog = ProgressDict[monster];
        if (!prog.IsComplete)
        {
            int index = UnityEngine.Random.Range(0, prog.vip.tokens);
            if (prog.IsSet(index))
            {
                prog.duplicates++;
                if (prog.duplicates > MAX_CONSECUTIVE_DUPLICATES)
                {
                    SpawnNextTokenForMonster(monster, origin);
                    prog.duplicates = 0;
                    return;
                }
            }
            else
            {
                prog.duplicates = 0;
            }
            SpawnToken(monster, index, origin);
        }
    }

    /// <summary>
    /// Sets a random bit directly with no floater and saves at once. The drawn bit may already be
    /// set, and a complete guest may be picked when no eligible guest is incomplete.
    /// </summary>
    Progress GetRandomToken()
    {
        string monster = GetRandomMonster();
        Progress prog = ProgressDict[monster];

        int index = UnityEngine.Random.Range(0, prog.vip.tokens);
        prog.Set(index);

        Save();

        return prog;
    }

    void SpawnToken(string monster, int index, GameObject _origin)
    {
        Progress prog = ProgressDict[monster];
        // A token that will finish the set flies to the screen centre, where the splash appears;
        // any other token flies to the card.
        bool willComplete = prog.WillBeComplete(index);
        FloaterInfo i = new FloaterInfo
        {
            floaterType = FloaterType.FlopCollect,
            floatToUiType = FloatToUI.Type.Puzzle,
            quantity = 1,
            icon = "icon_VIP_token",

            origin = _origin,
            target = willComplete ? center : card.transform,

            metaData = string.Format("{0}.{1}", monster, index),

            callback = FloaterCallback
        };

        Messenger.Broadcast<FloaterInfo>("SpawnFloat", i);
        Messenger.Broadcast("SpawnVipToken");
    }

    /// <summary>
    /// Reverses the "monster.index" metadata written by SpawnToken. Empty metadata falls back to a
    /// random eligible guest and a random index, so the caller always gets some progress.
    /// </summary>
    public Progress GetProgressFromMeta(string metaData, out string monster, out int index)
    {
        if (!string.IsNullOrEmpty(metaData))
        {
            string[] meta = metaData.Split('.');
            monster = meta[0];
            string sIndex = meta[1];
            index = int.Parse(sIndex);
            return ProgressDict[monster];
        }

        DisableLogging.Logger.LogError(string.Format("Guestbook::GetProgressFromMeta Could not parse \"{0}\" into a monster and index. Returning a different monster", metaData));
        monster = GetRandomMonster();
        index = UnityEngine.Random.Range(0, GetProgress(monster).vip.tokens);
        return ProgressDict[monster];
    }

    public void FloaterCallback(FloatToUI.Event e, FloatToUI _floater, string metaData)
    {
        if (e == FloatToUI.Event.Clicked)
        {
            string monster;
            int index;
            // StartCoroutine below runs DoQueue synchronously up to its first yield, so a free
            // queue may set currentToken and the floater offset before the redirect block runs.
            Progress prog = GetProgressFromMeta(metaData, out monster, out index);
            tokenQueue.Add(new CollectingToken{
                monster = monster,
                index = index,
                prog = prog,
                floater = _floater
            });

            if (currentToken == null)
            {
                StartCoroutine(DoQueue());
            }

            // if it's queued, redirect to the offscreen
            if (tokenQueue.Count > 0)
            {
                _floater.ChangeTarget(offscreen);
                _floater.targetOffset = new Vector3(-0.5f, 0f, 0f);

                foreach (var f in _floater.Followers)
                {
                    f.ChangeTarget(offscreen);
                    f.ChangeOffset(new Vector3(-0.5f, 0f, 0f));
                }
            }
        }
        else if (e == FloatToUI.Event.ReachedTarget)
        {
            // Only the token currently being shown is collected on arrival. Other floaters are
            // destroyed, but their queue entries stay and are collected later without a floater.
            if (currentToken != null && currentToken.floater == _floater)
            {
                CollectToken();
            }
            else
            {
                foreach (var f in _floater.Followers)
                {
                    f.gameObject.SetActive(false);
                }
                Destroy(_floater.gameObject);
            }
        }
    }

    /// <summary>
    /// If the token's guest completed in the meantime, it is moved to a random guest's lowest unset
    /// slot. This happens only when that pick is incomplete; otherwise the token is left unchanged.
    /// </summary>
    void CollectToken()
    {
        Progress prog = ProgressDict[currentToken.monster];
        if (prog.IsComplete)
        {
            string monster = GetRandomMonster();
            Progress replaceProg = ProgressDict[monster];
            if (!replaceProg.IsComplete)
            {
                currentToken.monster = replaceProg.monster.key;
                currentToken.prog = replaceProg;
                for (int i = 0; i < replaceProg.TotalTokens; i++)
                {
                    if (!replaceProg.IsSet(i))
                    {
                        currentToken.index = i;
                        break;
                    }
                }
            }
        }

        if (currentToken.WillBeComplete)
        {
            StartCoroutine(Bloop(currentToken.floater, currentToken.prog, currentToken.monster, currentToken.index));
        }
        else
        {
            StartCoroutine(CollectRoutine(currentToken.monster, currentToken.index, currentToken.floater));
        }
    }

    /// <summary>
    /// A completing token disables input and uses the splash's card. Input is enabled again in
    /// Bloop after the glow.
    /// </summary>
    GuestbookCard ShowCard()
    {
        GuestbookCard _card;

        if (!currentToken.WillBeComplete)
        {
            var ic = card.GetComponent<TweenPosition>();
            ic.PlayForward();

            card.Set(currentToken.monster, ProgressDict[currentToken.monster]);
            card.gameObject.SetActive(true);
            _card = card;
        }
        else
        {
            Game.DisableInput(this, true);

            Messenger.Broadcast("FoundClue");

            Messenger.Broadcast("OpenGuestbookSplash");
            splash.Set(currentToken.prog);

            _card = splash.Card;
        }

        _card.gameObject.SetActive(true);

        return _card;
    }

    /// <summary>
    /// Exits when nothing is queued or a token is already being shown. currentToken is the lock
    /// that keeps the card to one token at a time.
    /// </summary>
    IEnumerator DoQueue()
    {
        if (tokenQueue.Count < 1 || currentToken != null)
        {
            yield break;
        }

        // Waits until neither the card nor the splash is on screen.
        while (card.gameObject.activeInHierarchy || UIElement.CurrentLayer == "GuestbookSplash")
        {
            yield return null;
        }

        // A CloseVip placeholder at the head is simply discarded here. Its own flow is finished by
        // CloseRoutine.
        if (!tokenQueue[0].isVipLevel)
        {
            // With exactly one live token, the floater is steered onto the question-mark slot for
            // its index. The offset is doubled when the splash card is the target.
            if (tokenQueue.Count == 1 && tokenQueue[0].floater != null)
            {
                currentToken = tokenQueue[0];
                
                GuestbookCard _card = ShowCard();
                var child = _card.GetLayout().GetChild(currentToken.index);
                var uq = child.GetComponent<GuestbookToken>().questionMark;
                Transform t = uq.transform;
                Vector3 offset = t.position - _card.transform.position;

                if (currentToken.WillBeComplete)
                {
                    offset *= 2;
                }

                currentToken.floater.targetOffset = offset;
                foreach (var f in currentToken.floater.Followers)
                {
                    f.ChangeOffset(offset);
                }
            }
            else
            {
                // When several tokens are waiting, or the single one lost its floater, OrderBy
                // puts non-completing tokens first (false sorts before true), so the splash comes
                // last. The head is then collected without waiting for a floater to arrive, and a
                // completing head after a one-second delay.
                tokenQueue = tokenQueue.OrderBy(t => t.WillBeComplete).ToList();
                currentToken = tokenQueue[0];

                ShowCard();

                if (currentToken.WillBeComplete)
                {
                    DG.Tweening.DOVirtual.DelayedCall(1f, CollectToken);
                }
                else
                {
                    CollectToken();
                }
            }
        }
        else
        {
            tokenQueue.RemoveAt(0);
        }

        // Removes the shown token, so a later DoQueue starts from the next entry.
        if (currentToken != null)
        {
            tokenQueue.Remove(currentToken);
        }
    }

    /// <summary>
    /// Finishes a set: glows the final spot on the splash card and saves. It then waits until the
    /// UI is back on its base layer before forcing the guest to spawn, and only then releases the
    /// queue lock.
    /// </summary>
    IEnumerator Bloop(FloatToUI floater, Progress prog, string monster, int index)
    {
        if (floater != null)
        {
            floater.FadeOut();
        }

        yield return StartCoroutine(splash.Card.GlowSpot(index));
        Game.EnableInput(this);

        Save();
        while (!UIElement.OnBaseUILayer)
        {
            yield return null;
        }

        Messenger.Broadcast<string>("ForceSpawnVip", monster);
        Messenger.Broadcast("SaveData");

        currentToken = null;
        StartCoroutine(DoQueue());
    }

    void Collect(string monster, int index)
    {
        StartCoroutine(CollectRoutine(monster, index));
    }

    /// <summary>
    /// Waits until the card's slide-in tween has exactly reached its end position, then glows the
    /// slot, saves, and closes the card, which also restarts the queue.
    /// </summary>
    IEnumerator CollectRoutine(string monster, int index, FloatToUI floater = null)
    {
        TweenPosition tween = card.GetComponent<TweenPosition>();
        Progress prog = ProgressDict[monster];

        while (card.transform.localPosition != tween.to)
        {
            yield return null;
        }

        card.Set(monster, prog);

        if (floater)
        {
            floater.SendMessage("PlayCollect");
            floater.FadeOut();
            yield return new WaitForSeconds(0.2f);
        }

        yield return StartCoroutine(card.GlowSpot(index));
        Save();
        yield return StartCoroutine(CloseRoutine());
    }

    /// <summary>
    /// C# binds &amp;&amp; tighter than ||, so the first test is just "level exists and has no next
    /// level". A top-level guest, one with an unpaid level-up pending, or one at its rarity's
    /// maximum level does not advance. Its check-in is dropped and the card simply closes.
    /// </summary>
    void CloseVip(HotelMonster monster)
    {
        VipLevel level = null;
        Progress p;
        if (ProgressDict.TryGetValue(monster.data.key, out p))
        {
            string vipKey = p.monster.key;

            level = vipLevels.GetLevelForCheckins(p.checkIns);
            if (level != null && level.nextLevel == null || (p.checkIns == level.checkins && !p.paidToLevelUp) || level.IsMaxLevel(monster.data.rarity))
            {
                checkinMonsters.Remove(monster);
                StartCoroutine(CloseRoutine());
                return;
            }

            FloaterInfo i = new FloaterInfo
                {
                    floaterType = FloaterType.UI,
                    floatToUiType = FloatToUI.Type.VipCheckin,
                    quantity = 1,
                    icon = "Checkin_bell",

                    origin = monster.gameObject,
                    target = card.gameObject.activeInHierarchy ? offscreen : card.transform,
                    callback = VipFloatCallback,
                    offset = card.gameObject.activeInHierarchy ? new Vector3(-0.5f, 0f, 0f) : card.progressBar.transform.position - card.transform.position
            };
            Messenger.Broadcast<FloaterInfo>("SpawnFloat", i);

            // The placeholder takes the currentToken lock, so DoQueue stays idle until
            // CloseRoutine clears it.
            currentToken = new CollectingToken{isVipLevel = true};
            tokenQueue.Add(currentToken);

            if (!card.gameObject.activeInHierarchy)
            {
                card.Set(p.monster.key, p);
                var tween = card.GetComponent<TweenPosition>();
                tween.PlayForward();

                card.gameObject.SetActive(true);
            }
        }
    }

    void VipFloatCallback(FloatToUI.Event e, FloatToUI _floater, string meta)
    {
        if (e == FloatToUI.Event.ReachedTarget)
        {
            StartCoroutine(EndVipProgress());
        }
    }

    /// <summary>
    /// Takes check-ins in arrival order. It waits while the card or splash is busy with another
    /// guest, unless the card already shows this guest.
    /// </summary>
    IEnumerator EndVipProgress()
    {
        currentMonster = checkinMonsters.FirstOrDefault();
        if (currentMonster == null)
        {
            StartCoroutine(CloseRoutine());
            yield break;
        }

        while (card.ProgressKey != currentMonster.data.key && (card.gameObject.activeInHierarchy || UIElement.CurrentLayer == "GuestbookSplash"))
        {
            yield return null;
        }

        Progress prog;
        if (ProgressDict.TryGetValue(currentMonster.data.key, out prog))
        {
            string vk = prog.monster.key;
            checkinMonsters.Remove(currentMonster);

            if (!card.gameObject.activeInHierarchy)
            {
                TweenPosition tween = card.GetComponent<TweenPosition>();
                tween.PlayForward();
            }

            currentProgress = prog;
            currentVipLevel = vipLevels.GetLevelForCheckins(prog.checkIns);
            card.Set(vk, prog);
            card.gameObject.SetActive(true);
        }
        else
        {
            yield break;
        }

        // The count is raised only after the card's increment animation has been yielded to, so it
        // is not changed while the bar is still moving.
        yield return card.Increment();
        currentProgress.checkIns++;

        if (string.IsNullOrEmpty(currentProgress.faveMeal))
        {
            currentProgress.faveMeal = VipInfo.GenerateFaveMeal(currentVipLevel);
        }

        // Each new check-in clears the paid flag. Reaching the next level's threshold exactly
        // raises the level-up events; for example a next threshold of 10 fires when checkIns goes
        // from 9 to 10.
        currentProgress.paidToLevelUp = false;
        if (currentProgress.checkIns == currentVipLevel.nextLevel.checkins)
        {
            Messenger.Broadcast("VipCanLevelUp");
            Messenger.Broadcast("sfx_VipLevelUpCardStart");
        }

        card.Set(currentProgress);
        card.Refresh();

        Save();
        Messenger.Broadcast("SaveData");

        yield return new WaitForSeconds(.5f);

        StartCoroutine(CloseRoutine());
    }

    /// <summary>
    /// Shared ending for every card flow. It releases currentToken, removes a CloseVip placeholder
    /// from the queue, and after a short pause runs DoQueue for any waiting tokens.
    /// </summary>
    IEnumerator CloseRoutine()
    {
        yield return new WaitForSeconds(1f);

        TweenPosition tween = card.GetComponent<TweenPosition>();
        tween.PlayReverse();
        yield return new WaitForSeconds(tween.duration);

        card.gameObject.SetActive(false);
        if (currentToken != null && currentToken.isVipLevel)
        {
            tokenQueue.Remove(currentToken);
        }
        currentToken = null;   
        
        yield return new WaitForSeconds(.2f);
        StartCoroutine(DoQueue());
    }

    /// <summary>
    /// Number of repeat draws allowed in a row before SpawnRandomTokenForMonster forces an unset
    /// token.
    /// </summary>
    const int MAX_CONSECUTIVE_DUPLICATES = 4;

    #region private variables

    /// <summary>
    /// Monsters whose luggage check-in has not yet been shown on the card, oldest first.
    /// </summary>
    List<HotelMonster> checkinMonsters;

    List<CollectingToken> tokenQueue;
    /// <summary>
    /// The token or check-in currently on screen; null means the card flow is free.
    /// </summary>
    CollectingToken currentToken;
    /// <summary>
    /// Carry the guest and level across yields in EndVipProgress.
    /// </summary>
    Progress currentProgress;
    VipLevel currentVipLevel;
    HotelMonster currentMonster;

    Dictionary<string, Progress> progress;

    /// <summary>
    /// Built on first use from every non-custom monster whose VIP data has at least one token; the
    /// saved string then overwrites matching entries. Setting progress to null forces this to run
    /// again.
    /// </summary>
    private Dictionary<string, Progress> ProgressDict
    {
        get
        {
            if (progress == null)
            {
                progress = new Dictionary<string, Progress>();
                string savedProgress = MonoSingleton<SaveManager>.Instance.Get<string>("Guestbook");

                var monsters = DatabaseAsset<MonsterData>.Where(m => !m.custom);
                foreach (var m in monsters)
                {
                    VipData vip = DatabaseAsset<VipData>.Get(m.vipKey);
                    if (vip.tokens > 0)
                    {
                        Progress prog = new Progress{
                            monster = m,
                            vip = vip
                        };
                        progress.Add(m.key, prog);
                    }
                }

                if (!string.IsNullOrEmpty(savedProgress))
                {
                    var progs = savedProgress.Split(',');
                    foreach (var p in progs)
                    {
                        var info = p.Split('|');
                        string vkey = info[0];
                        string smask = info[1];

                        // A saved key that no longer matches a non-custom monster with tokens is
                        // skipped, because the dictionary only holds those.
                        Progress prog;
                        if (!progress.TryGetValue(vkey, out prog))
                        {
                            continue;
                        }
                        prog.mask = int.Parse(smask, System.Globalization.NumberStyles.HexNumber);
                        // Fields are read by position, and the length checks let shorter records
                        // load. A record without a check-in field marks a complete guest as
                        // already paid.
                        if (info.Length > 2)
                        {
                            prog.checkIns = int.Parse(info[2]);
                        }
#pragma warning disable 612
                        else if (prog.IsComplete)
                        {
                            prog.paidToLevelUp = true;
                        }
#pragma warning restore 612

                        if (info.Length > 3)
                        {
                            prog.duplicates = int.Parse(info[3]);
                        }

                        if (info.Length > 4)
                        {
                            prog.paidToLevelUp = info[4] == "Y";
                        }

                        // A guest with no check-ins never has a level-up pending.
                        if (prog.checkIns == 0)
                        {
                            prog.paidToLevelUp = true;
                        }

                        // A field 5 that is empty, saved for a guest with no requirements, loads
                        // as an empty list.
                        if (info.Length > 5)
                        {
                            List<RequirementsData> reqs = new List<RequirementsData>();
                            var rs = info[5].Split(new[] { '&' }, System.StringSplitOptions.RemoveEmptyEntries);
                            foreach (var r in rs)
                            {
                                var rinfo = r.Split('-');
                                RequirementsData rdata = new RequirementsData{
                                    type = rinfo[0],
                                    parameter = rinfo[1]
                                };
                                reqs.Add(rdata);
                            }

                            // Assigning the loaded list, even an empty one, stops the Requirements
                            // getter from generating requirements for this guest.
                            prog.Requirements = reqs;
                        }

                        if (info.Length > 6)
                        {
                            prog.faveMeal = info[6];
                        }

                        if (info.Length > 7)
                        {
                            prog.seenLevelUp = info[7] == "Y";
                        }
                    }
                }
            }

            return progress;
        }
    }

#endregion
}
