/*
 * Debug screen that asks the server for a monster list, lets the user pick one and edit its stats,
 * and then starts a lobby match with those settings. Start fills the dropdown and the stat fields.
 * OnSelect, OnToggleChanged, OnGo and OnBack are UI callbacks that share the monsters node and the
 * master flag.
 */
using Monster.HTTP;
using Monster.Lobby;
using Monster.Utils;
using System.Collections;
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;
using UnityEngine.UI;

public class DebugLoader : MonoBehaviour
{
	[SerializeField]
	private Dropdown monsterDropdown;
	[SerializeField]
	private InputField hpInput;
	[SerializeField]
	private InputField atkInput;
	[SerializeField]
	private InputField spdInput;
	[SerializeField]
	private Toggle masterToggle;

	private JsonNode monsters;
	private bool master = true;

	private IEnumerator Start()
	{
		WWWManager manager = Singleton<WWWManager>.Instance;
		yield return manager.SendData(null, "monster_debug");
		monsters = manager.GetResponse()["monsters"];
		List<Dropdown.OptionData> options = new List<Dropdown.OptionData>();
		// Option a matches entry a of monsters, which OnSelect and OnGo rely on when they index
		// monsters by the dropdown value.
		for (int a = 0; a != monsters.Count; ++a) {
            string idname = monsters[a]["monsterid"].Get<string>();
            MonsterFactory mf = new MonsterFactory(idname);
            options.Add(new Dropdown.OptionData(LocalizationManager.GetTranslation(idname), mf.GetNormals()[0]));
		}
		monsterDropdown.AddOptions(options);
		OnSelect(0);
	}

	public void OnToggleChanged()
	{
		master = masterToggle.isOn;
		monsterDropdown.interactable = master;
		hpInput.interactable = master;
		atkInput.interactable = master;
		spdInput.interactable = master;
	}

	public void OnSelect(int index)
	{
		// The entry is chosen by monsterDropdown.value; the index argument is not read.
		hpInput.text = monsters[monsterDropdown.value]["hp"].Get<long>().ToString();
		atkInput.text = monsters[monsterDropdown.value]["attack"].Get<long>().ToString();
		spdInput.text = monsters[monsterDropdown.value]["speed"].Get<double>().ToString();
    }

	public void OnGo()
	{
		Lobby.MatchmakingToken = "DEBUG";
		// Master mode joins the id and the field texts as typed, so an entry with hp 500, attack
		// 30 and speed 1.2 gives "id,500,30,1.2"; otherwise the value is "slave".
		Lobby.ExtraData = master ?
		  monsters[monsterDropdown.value]["monsterid"].Get<string>() + "," + hpInput.text + "," + atkInput.text + "," + spdInput.text : "slave";
		Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Lobby);
	}

	public void OnBack()
	{
		Singleton<MonsterSceneLoader>.Instance.Replace(Scene.Map);
	}
}
