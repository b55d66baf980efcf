namespace MithrilMine.Functions
{
    /// <summary>
    /// Equip effect that grants extra eitr. The eitr itself is added by the GetTotalFoodValue
    /// postfix while the effect is on the player; this keeps the amount and shows it.
    /// </summary>
    public class SE_AddEitr : StatusEffect
    {
        public float m_eitr;

        public void SetEitr(float eitr)
        {
            m_eitr = eitr;
            m_tooltip = "Eitr +" + eitr;
        }
    }
}
