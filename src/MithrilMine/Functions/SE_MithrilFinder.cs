using System.Linq;
using UnityEngine;

namespace MithrilMine.Functions
{
    /// <summary>
    /// The golden wishbone's equip effect: about once a second it looks for the closest mithril
    /// deposit within its beacon's range and pings at the wearer, from every second when close
    /// to every five seconds at the edge of the range.
    /// </summary>
    public class SE_MithrilFinder : StatusEffect
    {
        private const string DepositPrefab = "BMM_MineRock_Mithril";
        private const string PingPrefab = "_bmm_vfx_WishbonePing";

        private Beacon _deposit;
        private float _searchTimer = 1f;
        private float _pingTimer;

        private void Awake()
        {
            name = "bmm_mithrilfinder";
            m_name = "$se_bmm_mithrilfinder";
            m_tooltip = "$se_bmm_mithrilfinder_tooltip";
        }

        public override void UpdateStatusEffect(float dt)
        {
            base.UpdateStatusEffect(dt);
            Vector3 position = m_character.transform.position;

            _searchTimer += dt;
            if (_searchTimer >= 1f)
            {
                _searchTimer = 0f;
                _deposit = Beacon.m_instances
                    .Where(beacon => beacon.name.StartsWith(DepositPrefab) && Vector3.Distance(position, beacon.transform.position) <= beacon.m_range)
                    .OrderBy(beacon => Vector3.Distance(position, beacon.transform.position))
                    .FirstOrDefault();
            }
            if (_deposit == null) return;

            float distance = Vector3.Distance(position, _deposit.transform.position);
            _pingTimer += dt;
            if (_pingTimer < Mathf.Lerp(1f, 5f, distance / _deposit.m_range)) return;

            _pingTimer = 0f;
            GameObject ping = Instantiate(ZNetScene.instance.GetPrefab(PingPrefab));
            ping.transform.position = position;
        }
    }
}
