/*
 * Runs a mixed round that switches between child games, one for each entry in mixQtypes. Each
 * child is built from its prefab the first time its index comes up and is then hidden and reused.
 * LoadQuestion reads CurrentGameNum, hides the previous child, shows the selected one with its
 * cached title and passes the question on. Child answer and skip events call NextQuestion, so the
 * round moves forward through this controller. Load must run first because it sizes the three
 * arrays.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class WorldCupController : IGameController
{
    private int gameNum = -1;
    private GameObject[] prefabs;
    private IGameController[] controllers;
    private string[] titles;

    public override void Load()
    {
        int length = mixQtypes.Length;
        prefabs = new GameObject[length];
        controllers = new IGameController[length];
        titles = new string[length];
        NextQuestion();
    }

    private void LoadGame()
    {
        GameObject go = Instantiate(Resources.Load(Const.DirPath.GAME_PREFAB_DIR_PATH + mixQtypes[gameNum])) as GameObject;
        go.transform.SetParent(transform, false);
        prefabs[gameNum] = go;
        // For Khmer, the title is wrapped in a rich-text size tag of 75.
        if (I2.Loc.LocalizationManager.CurrentLanguage == "Khmer")
        {
            titles[gameNum] = "<size=75>" + I2.Loc.LocalizationManager.GetTranslation(mixQtypes[gameNum] + "Title") + "</size>";
        }
        else
        {
            titles[gameNum] = I2.Loc.LocalizationManager.GetTranslation(mixQtypes[gameNum] + "Title");
        }

        IGameController controller = go.GetComponent<IGameController>();
        controller.Set(gameModel, view, mixQtypes[gameNum], stage, true);
        controller.SetIsFirstQuestion(false);
        // Answering or skipping in a child game moves the round on. A skip is also recorded on
        // gameModel.
        controller.AddQuestionAnsweredEvent(delegate()
        {
            isFirstQuestion = false;
            NextQuestion();
        });
        controller.AddSkipOverride(delegate ()
        {
            isFirstQuestion = false;
            gameModel.UsedSkip();
            NextQuestion();
        });
        controllers[gameNum] = controller;
        controllers[gameNum].Load();
    }

    public override void LoadQuestion(Dictionary<string, object> question)
    {
        // After a restart, the question goes to the current child without switching games.
        if (restarted)
        {
            controllers[gameNum].LoadQuestion(question);
            return;
        }
        nextQuestion = question;
        if (!isFirstQuestion && prefabs[gameNum] != null)
        {
            prefabs[gameNum].SetActive(false);
        }
        // For example, CurrentGameNum 2 selects mixQtypes[2] and its slot in each array.
        gameNum = Convert.ToInt16(question["CurrentGameNum"]);
        if(prefabs[gameNum] == null)
        {
            LoadGame();
        }
        prefabs[gameNum].SetActive(true);
        view.SetTitle(titles[gameNum]);
        controllers[gameNum].SetFlagsToFalse();
        controllers[gameNum].SetBackgroundColor();
        controllers[gameNum].LoadQuestion(question);
    }

    public override void Skip()
    {
        controllers[gameNum].Skip();
    }
}
