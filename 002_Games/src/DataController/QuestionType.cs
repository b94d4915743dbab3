/*
 * Formats that IQuestion.Format returns for each survey question.
 */
namespace DataController
{
	public enum QuestionType
	{
		checkbox,
		radio,
		text,
		textarea
	}
}
