/*
 * Moves a CharacterController each frame from the input axes. Steering and jumping happen only
 * while grounded, and gravity pulls on it every frame.
 */
using UnityEngine;

public class CharControlk : MonoBehaviour
{
    public CharacterController controller;

    public float speed = 6.0f;
    public float jumpSpeed = 8.0f;
    public float gravity = 20.0f;
    private Vector3 moveDirection = Vector3.zero;

    void Start()
    {

    }

    void Update()
    {
        controller = GetComponent<CharacterController>();
        if (controller.isGrounded)
        {
            moveDirection = new Vector3(Input.GetAxis("Horizontal"), 0, Input.GetAxis("Vertical"));
            moveDirection = transform.TransformDirection(moveDirection);
            moveDirection *= speed;
            if (Input.GetButton("Jump"))
                moveDirection.y = jumpSpeed;
        }
        // moveDirection is rebuilt only on the ground, so in the air the downward speed keeps
        // growing from frame to frame.
        moveDirection.y -= gravity * Time.deltaTime;
        controller.Move(moveDirection * Time.deltaTime);
    }
}
