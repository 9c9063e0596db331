/*
 * Builds a skill's display title, preferring its title phrase text over Title, and fills a storage
 * phrase with that title and the value plus Postfix.
 */
using Assets.Scripts.Common;
using Assets.Scripts.ServerData;

namespace ServerData
{
    public static class SkillExt
    {
        public static string GetTitle(this Skill skill)
        {
            return skill.TitlePhraseId != null ? skill.TitlePhraseId.Text : skill.Title;
        }
        public static string GetTitle(this Skill skill, string phrase, float value)
        {
            return Utils.F(GeneratorUtils.GetPhrase(skill.Storage, phrase), GetTitle(skill), value + skill.Postfix);
        }
    }
}
