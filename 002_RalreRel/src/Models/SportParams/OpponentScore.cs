using CallaDex;

namespace RalreRel.Models.SportParams
{
    /// <summary>
    /// Reuses Score's behaviour and changes only the name, label and image.
    /// </summary>
    public class OpponentScore : Score
    {
        /// <summary>
        /// Static and not const, so unlike the other names this one can be reassigned at run time.
        /// </summary>
        public static string ParameterName = "OpponentScore";


        /* Retrieve the parameter name */
        public override string GetParameterName()
        {
            return ParameterName;
        }

        /* Retrieve the name of the parameter - translated */
        public override string GetParameterNameTranslated()
        {
            // Shares its translated label with Opponent.
            return Localisation.OpponentParam;
        }


        /* Get the name of the texture used for this parameter */
        public override string GetTextureName()
        {
            return "OpponentScore.png";
        }
    }
}
