using UnityEngine;

namespace Merge
{
	/// <summary>
	/// Base for a component that has one shared Instance. The flags are set by the derived class's
	/// constructor: AutoCreate makes the object on first use when none is in the scene, Enforce
	/// makes a second copy destroy itself, Persist keeps the instance across scene loads.
	/// </summary>
	public class Singleton<T> : MonoBehaviour where T : Singleton<T>
	{
		static T m_instance;

		protected bool singletonAutoCreateInstance = false;
		protected bool singletonEnforceSingleInstance = false;
		protected bool singletonPersistInstance = false;

		/// <summary>
		/// Null when none is in the scene and the type does not auto-create. The flags live on the
		/// instance, so an auto-created one is made first and removed again if it may not stay.
		/// </summary>
		public static T Instance
		{
			get
			{
				if(m_instance == null)
				{
					T found = FindObjectOfType<T>();

					if(found == null)
					{
						found = new GameObject(typeof(T).Name).AddComponent<T>();

						if(!found.singletonAutoCreateInstance)
						{
							DestroyImmediate(found.gameObject);
							m_instance = null;
							return null;
						}
					}

					found.Register();
				}

				return m_instance;
			}
		}

		/// <summary>
		/// Registered here rather than in Awake, because the derived class declares its own Awake.
		/// </summary>
		protected void OnEnable()
		{
			Register();
		}

		void Register()
		{
			if(m_instance == null)
			{
				m_instance = (T)this;

				if(singletonPersistInstance)
				{
					DontDestroyOnLoad(gameObject);
				}
			}
			else if(m_instance != this && singletonEnforceSingleInstance)
			{
				Destroy(gameObject);
			}
		}
	}
}
