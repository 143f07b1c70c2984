/*
 * A goal entry that, once Activate is called, listens on Messenger for its message, with the
 * handler chosen by paramType. A message that meets the condition broadcasts "UpdateGoal" with a
 * progress amount. The one exception is an INT EQUALS goal with a target other than 1, which
 * broadcasts "SetGoalProgress" with the received value instead. Deactivate removes the handler
 * chosen the same way, so message and paramType must stay unchanged between the two calls.
 * GoalToUnlock refers to another goal by key and index.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[Serializable]
public class GoalToUnlock
{
    public string key;
    public int index;
}
[Serializable]
public class GoalData : BitmaskData
{
    public string title;
    public string description;
    public int target;
    public int xp;
    public GoalReward rewardType;
    public int rewardAmount;
    public string message;
    public ParameterType paramType;
    public ConditionType conditionType;
    public List<GoalToUnlock> unlocks;
    public bool flagAchievement;
    public bool completed;
    public string sParameter;
    public string sParameter2;
    public int iParameter;
    public float fParameter;
    /// <summary>
    /// Left null unless GoalsAsset.ParseServer reads a numeric achievement column, which also sets
    /// scrollweight.
    /// </summary>
    public int? levelstart;
    /// <summary>
    /// Stays at int.MaxValue unless a numeric achievement column sets it.
    /// </summary>
    public int scrollweight = int.MaxValue;
    public string Title
    {
        get
        {
            // The stored title and description are localization keys, translated on every read.
            return Utils.Localize(title);
        }
    }
    public string Description
    {
        get
        {
            string desc = Utils.Localize(description);
            if (desc.Contains("{0}"))
            {
                // The {0} placeholder gets target when it is above 1, otherwise iParameter. For
                // example, target 5 shows 5, while target 1 with iParameter 3 shows 3.
                return string.Format(desc, target > 1 ? target : iParameter);
            }
            return desc;
        }
    }
    public void Activate()
    {
        // A paramType with no case here registers nothing, so that goal never progresses.
        switch (paramType)
        {
            case ParameterType.NONE:
                {
                    Messenger.AddListener(message, OnMessage);
                }
                break;
            case ParameterType.INT:
                {
                    Messenger.AddListener<int>(message, OnMessageInt);
                }
                break;
            case ParameterType.FLOAT:
                {
                    Messenger.AddListener<float>(message, OnMessageFloat);
                }
                break;
            case ParameterType.STRING:
                {
                    Messenger.AddListener<string>(message, OnMessageString);
                }
                break;
            case ParameterType.TWO_STRINGS:
                {
                    Messenger.AddListener<string, string>(message, OnMessageString2);
                }
                break;
            case ParameterType.SUM_INT:
                {
                    Messenger.AddListener<int>(message, OnMessageSumInt);
                }
                break;
        }
    }
    public void Deactivate()
    {
        switch (paramType)
        {
            case ParameterType.NONE:
                {
                    Messenger.RemoveListener(message, OnMessage);
                }
                break;
            case ParameterType.INT:
                {
                    Messenger.RemoveListener<int>(message, OnMessageInt);
                }
                break;
            case ParameterType.FLOAT:
                {
                    Messenger.RemoveListener<float>(message, OnMessageFloat);
                }
                break;
            case ParameterType.STRING:
                {
                    Messenger.RemoveListener<string>(message, OnMessageString);
                }
                break;
            case ParameterType.TWO_STRINGS:
                {
                    Messenger.RemoveListener<string, string>(message, OnMessageString2);
                }
                break;
            case ParameterType.SUM_INT:
                {
                    Messenger.RemoveListener<int>(message, OnMessageSumInt);
                }
                break;
        }
    }
    void Increment(int progress = 1)
    {
        // A progress of 1 counts one occurrence; SUM_INT goals pass larger amounts.
        Messenger.Broadcast<GoalData, int>("UpdateGoal", this, progress);
    }
    void OnMessage()
    {
        Increment();
    }
    void OnMessageInt(int param)
    {
        switch (conditionType)
        {
            case ConditionType.EQUALS:
                {
                    // A target of 1 means a single exact match completes the goal; any other
                    // target treats the received value as the absolute progress.
                    if (target == 1)
                    {
                        if (param == iParameter)
                        {
                            Increment();
                        }
                    }
                    else
                    {
                        Messenger.Broadcast<GoalData, int>("SetGoalProgress", this, param);
                    }
                }
                break;
            case ConditionType.GREATER_OR_EQUAL:
                {
                    if (param >= iParameter)
                    {
                        Increment();
                    }
                }
                break;
            case ConditionType.LESS_THAN:
                {
                    if (param < iParameter)
                    {
                        Increment();
                    }
                }
                break;
        }
    }
    void OnMessageFloat(float param)
    {
        switch (conditionType)
        {
            case ConditionType.EQUALS:
                {
                    // Float equality uses Mathf.Approximately, so tiny rounding differences still
                    // count as equal.
                    if (Mathf.Approximately(param, fParameter))
                    {
                        Increment();
                    }
                }
                break;
            case ConditionType.GREATER_OR_EQUAL:
                {
                    if (param >= fParameter)
                    {
                        Increment();
                    }
                }
                break;
            case ConditionType.LESS_THAN:
                {
                    if (param < fParameter)
                    {
                        Increment();
                    }
                }
                break;
        }
    }
    void OnMessageString(string param)
    {
        // Exact, case-sensitive string equality; an unset sParameter matches only a null message.
        if (sParameter == param)
        {
            Increment();
        }
    }
    void OnMessageString2(string param1, string param2)
    {
        if (sParameter == param1 && sParameter2 == param2)
        {
            Increment();
        }
    }
    void OnMessageSumInt(int param)
    {
        // Adds the received value as progress, so a message carrying 3 counts as three steps.
        Increment(param);
    }
}
