/*
 * Copies Controller state into Animator parameters on each physics tick, writing each one only
 * when it differs. Until an Animator is assigned, one is taken from the picked hero. The
 * PhotonTransformObject is turned on when moving, attacking or a nonzero skill begins. Creeps that
 * are not bots never get the Skill parameter.
 */
using UnityEngine;

public class AnimatorClass : MonoBehaviour
{
	/// <summary>Values of the Animator's "Skill" parameter.</summary>
	public enum Animations
	{
		Skill01 = 1
	}

	private void FixedUpdate()
	{
		if (this.PlayerAnimator != null)
		{
			this.PlayAnim();
		}
		else if (this.GeneralPlayerSettings.PickedHero != null)
		{
			this.PlayerAnimator = this.GeneralPlayerSettings.PickedHero.GetComponent<Animator>();
		}
		// The Animator's runtime controller is handed to MainController once, while that field is
		// still null.
		if (this.PlayerAnimator != null && this.MainController.RuntimeAnimator == null)
		{
			this.MainController.RuntimeAnimator = this.PlayerAnimator.runtimeAnimatorController;
		}
	}

	private void PlayAnim()
	{
		if (this.PlayerAnimator.GetBool("IsMove") != this.MainController.IsMoving)
		{
			if (this.MainController.IsMoving && !this.MainController.PhotonTransformObject.enabled)
			{
				this.MainController.PhotonTransformObject.enabled = true;
			}
			this.PlayerAnimator.SetBool("IsMove", this.MainController.IsMoving);
		}
		if (this.PlayerAnimator.GetBool("IsAttack") != this.MainController.IsAttack)
		{
			if (this.MainController.IsAttack && !this.MainController.PhotonTransformObject.enabled)
			{
				this.MainController.PhotonTransformObject.enabled = true;
			}
			this.PlayerAnimator.SetBool("IsAttack", this.MainController.IsAttack);
		}
		if (this.PlayerAnimator.GetBool("IsStun") != this.MainController.IsStun)
		{
			this.PlayerAnimator.SetBool("IsStun", this.MainController.IsStun);
		}
		if (this.PlayerAnimator.GetInteger("AttackAnim") != this.MainController.AttackIndex)
		{
			this.PlayerAnimator.SetInteger("AttackAnim", this.MainController.AttackIndex);
		}
		if (this.PlayerAnimator.GetBool("IsDie") != this.MainController.IsDie)
		{
			this.PlayerAnimator.SetBool("IsDie", this.MainController.IsDie);
		}
		if (this.PlayerAnimator.GetFloat("AnimationMultiplier") != this.MainController.AnimatorSpeed)
		{
			this.PlayerAnimator.SetFloat("AnimationMultiplier", this.MainController.AnimatorSpeed);
		}
		// Creeps that are not bots return here, before the Skill parameter is synced.
		if (this.MainController.Characteristics.IsCreep && !this.MainController.Characteristics.IsBot)
		{
			return;
		}
		if (this.PlayerAnimator.GetInteger("Skill") != this.MainController.Skill)
		{
			if (this.MainController.Skill != 0 && !this.MainController.PhotonTransformObject.enabled)
			{
				this.MainController.PhotonTransformObject.enabled = true;
			}
			this.PlayerAnimator.SetInteger("Skill", this.MainController.Skill);
		}
	}

	public GeneralPlayerSettings GeneralPlayerSettings;

	public Animator PlayerAnimator;

	public Controller MainController;
}
