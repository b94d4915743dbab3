/*
 * Holds one level's questions and the indices already used, so questions are handed out without
 * repeats until every one has been shown.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System;
using System.Linq;

public class NormalLevel : IQuestionLevel
{
    private int levelNum;
    private IList<Dictionary<string, System.Object>> questions = new List<Dictionary<string, System.Object>>();
    private IList<int> answeredQuestions = new List<int>();

    public void AddQuestion(Dictionary<string, System.Object> question)
    {
        questions.Add(question);
    }

    public Dictionary<string, System.Object> GetQuestion(int questionNumber)
    {
        return questions[questionNumber];
    }

    /// <summary>
    /// Once every index is used, the list is cleared and a new round begins. An index is drawn at
    /// random and, if already used, drawn again by recursion; with 10 questions and 9 used, each
    /// try succeeds one time in 10. The level needs at least one question.
    /// </summary>
    public Dictionary<string, System.Object> GetRandomQuestion()
    {
        if (answeredQuestions.Count == questions.Count)
        {
            answeredQuestions.Clear();
        }
        int q;
        q = UnityEngine.Random.Range(0, questions.Count);

        if (answeredQuestions.Contains(q))
        {
            return GetRandomQuestion();
        }

        answeredQuestions.Add(q);
        return GetQuestion(q);
    }


    public Dictionary<string, System.Object> GetTouchHintQuestion()
    {
        for (int i = 0; i < questions.Count; i++)
        {
            Dictionary<string, System.Object> question = questions[i];	
            // The first flagged question is returned on every call. It is also marked as used, so
            // AnsweredAllQuestions counts it.
            if (Convert.ToBoolean(question["is_touch_hint"]))
            {
                if (!answeredQuestions.Contains(i))
                {
                    answeredQuestions.Add(i);
                }
                return question;
            }
        }
        // With no flagged question, this falls back to a random unused one.
        return GetRandomQuestion();
    }

    public bool AnsweredAllQuestions()
    {
        // This comparison works because indices are only added when they are not already present.
        return answeredQuestions.Count == questions.Count;
    }

    public int LevelNumber()
    {
        return levelNum;
    }

    public void SetLevelNumber(int level)
    {
        levelNum = level;
    }

    public int NumberOfQuestions()
    {
        return questions.Count;
    }

    public int[] GetAnsweredQuestions()
    {
        int[] q = new int[answeredQuestions.Count];
        for(int i = 0; i < answeredQuestions.Count; i++) {
            q[i] = answeredQuestions[i];
        }
        return q;
    }

    public void SetAnsweredQuestions(int[] questions)
    {
        // The indices are taken as given and are not checked against the number of questions.
        answeredQuestions = questions.ToList();
    }
}
