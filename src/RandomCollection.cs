/*
 * Activates a random selection of a GameObject's children, cycling so none repeats before all have
 * been used. Used names live in a static map keyed by the GameObject's name, so objects sharing a
 * name share one history across instances and scene loads.
 */
using UnityEngine;
using System.Collections.Generic;

public class RandomCollection : MonoBehaviour 
{
	public List<string> activeList = new List<string>();
	public List<string> usedList;
	
	static Dictionary<string, List<string>> usedLists = new Dictionary<string, List<string>>();
	
	public int spawnRandom;
	
	void Start () 
	{
		if(usedLists.ContainsKey(name))
		{
			usedList = usedLists[name];
		}
		else
		{
			usedList = new List<string>();
			usedLists.Add(name, usedList);
		}
		
		foreach(Transform child in transform)
		{
			if(!usedList.Contains(child.name))
			{
				activeList.Add(child.name);
			}
		}
		
		// Each pick moves a name from active to used; when active runs out, all used names move
		// back first. Integer Random.Range excludes its upper bound.
		for(int i = 0; i < spawnRandom; i++)
		{
			if(activeList.Count == 0)
			{
				activeList.AddRange(usedList);
				usedList.Clear();
			}
			
			int index = Random.Range(0, activeList.Count);
			
			string key = activeList[index];
			
			transform.Find(key).gameObject.SetActive(true);
			usedList.Add(key);
			
			activeList.RemoveAt(index);
		}
	}
	
	public T Get<T>(string key) where T : Component
	{
		Transform child = transform.Find(key);
	
		return child.GetComponent<T>();
	}
	
	public T GetRandom<T>() where T : Component
	{		
		if(activeList.Count == 0)
		{
			activeList.AddRange(usedList);
			usedList.Clear();
		}
		
		int index = Random.Range(0, activeList.Count);
		
		T component = Get<T>(activeList[index]);

		activeList.RemoveAt(index);
		usedList.Add(component.name);
		
		return component;
	}
}
