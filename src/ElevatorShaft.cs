/*
 * Moves this object back and forth along m_points at m_speed, reversing at either end, and stops
 * at every waypoint until m_canMove is set true again.
 */
using UnityEngine;

public class ElevatorShaft : MonoBehaviour {
  private int i;
  public int m_startPoint;
  public Transform[] m_points;
  public bool m_canMove = true;
  public float m_speed = 2f;
  private bool m_reverse = false;

  public void Start() {
    transform.position = m_points[m_startPoint].position;
    i = m_startPoint;
  }

  public void Update() {
    // Arrival within 0.01 units clears m_canMove; at the last or first point the direction flips
    // and the frame returns without moving.
    if (Vector3.Distance(transform.position, m_points[i].position) < 0.01f) {
      m_canMove = false;
      if (i == m_points.Length - 1) {
        m_reverse = true;
        i--;
        return;
      } else if (i == 0) {
        m_reverse = false;
        i++;
        return;
      } else if (m_reverse) {
        i--;
      } else {
        i++;
      }
    }
    if (m_canMove) {
      transform.position = Vector3.MoveTowards(transform.position, m_points[i].position, m_speed * Time.deltaTime);
    }
  }
}
