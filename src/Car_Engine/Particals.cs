using System.Collections.Generic;
using Microsoft.Xna.Framework;

namespace Car_Engine
{
	/// <summary>
	/// Класс отвечает за эффекты с известными положением, скоростью и временем жизни.
	/// </summary>
	public class Particals
	{
		public class Partical
		{
			public Vector3 Position, Velocity;
			public float Time, LiveTime = 1;
			
			public Partical(Vector3 _Position, Vector3 _Velocity)
			{
				Position = _Position;
				Velocity = _Velocity;
				Time = 0;
			}
		}
		
		public LinkedList<Partical> ParticalsList = new LinkedList<Partical>();
		
		/// <summary>
		/// Добавить одиночный эффект.
		/// </summary>
		/// <param name="_Partical">Добавленный эффект.</param>
		public void AddPartical(Partical _Partical)
		{
			ParticalsList.AddLast(_Partical);
		}
		
		/// <summary>
		/// Обновить положение эффектов.
		/// </summary>
		/// <param name="_Dt">Время шага.</param>
		public void Update(float _Dt)
		{
			Queue<Partical> EndParticals = new Queue<Partical>();
			foreach (Partical p in ParticalsList) {
				p.Time += _Dt;
				p.Position += p.Velocity * _Dt;
				// Drag grows with the cube of the velocity, worked out per component, so fast
				// particles slow sharply. This applies on every step.
				p.Velocity -= p.Velocity * p.Velocity * p.Velocity * _Dt * 0.03f;
				// Finished particles are queued and removed after the loop, because removing from
				// a LinkedList during foreach throws.
				if (p.Time > p.LiveTime)
					EndParticals.Enqueue(p);
			}
			while (EndParticals.Count != 0) {
				ParticalsList.Remove(EndParticals.Dequeue());
			}
		}
	}
}
