/*
 * Builds a pair of blocky first-person arms out of primitive cubes at runtime and animates them
 * each frame from the state of a TamplierThirdPersonController. EnsureRig runs from both Awake and
 * LateUpdate. On every call it looks up the camera and controller and re-parents the rig under the
 * camera, but it builds the cube hierarchy and materials only once, guarded by rigRoot. Animate
 * then reads move speed, sprint, ledge and look input, sums breathing, walk bob, look sway and an
 * attack punch into target poses, and eases the root and each arm and hand toward them.
 */
using UnityEngine;

[DisallowMultipleComponent]
public sealed class FirstPersonHandsRig : MonoBehaviour
{
    [Header("References")]
    public TamplierThirdPersonController controller;
    public Transform cameraTransform;

    [Header("Colors")]
    public Color sleevesColor = new Color(0.12f, 0.12f, 0.13f, 1f);
    public Color skinColor = new Color(0.62f, 0.48f, 0.37f, 1f);

    [Header("Pose")]
    public Vector3 idleLocalPosition = new Vector3(0f, -0.58f, 0.74f);
    public Vector3 ledgeLocalPosition = new Vector3(0f, -0.37f, 0.62f);
    [Min(1f)] public float positionSharpness = 16f;
    [Min(1f)] public float rotationSharpness = 14f;

    [Header("Motion")]
    [Min(0f)] public float breatheAmount = 0.018f;
    [Min(0f)] public float walkBobAmount = 0.055f;
    [Min(0f)] public float sprintBobAmount = 0.075f;
    [Min(0f)] public float lookSwayAmount = 0.0025f;
    [Min(0f)] public float lookTiltAmount = 0.055f;
    [Min(0.05f)] public float attackDuration = 0.32f;
    [Min(0f)] public float attackPunchAmount = 0.18f;

    /// <summary>
    /// Root of the generated hierarchy; null means the rig has not been built yet, which is the
    /// flag both EnsureRig and Animate test.
    /// </summary>
    private Transform rigRoot;
    private Transform leftArm;
    private Transform rightArm;
    private Transform leftHand;
    private Transform rightHand;
    private Material sleevesMaterial;
    private Material skinMaterial;
    /// <summary>
    /// Accumulated walk-cycle angle in radians; it advances at a speed-dependent cadence and is
    /// never wrapped.
    /// </summary>
    private float walkPhase;
    /// <summary>
    /// Velocity state that Vector3.SmoothDamp carries between frames for the root, so it must
    /// persist across calls.
    /// </summary>
    private Vector3 rootVelocity;
    /// <summary>
    /// Rest poses captured at build time; Animate always offsets from these rather than from the
    /// current pose, so offsets never pile up frame over frame.
    /// </summary>
    private Vector3 leftHandBase;
    private Vector3 rightHandBase;
    private Quaternion leftArmBaseRotation;
    private Quaternion rightArmBaseRotation;
    private Quaternion leftHandBaseRotation;
    private Quaternion rightHandBaseRotation;
    /// <summary>
    /// Seconds left in the current attack; zero means no attack is playing.
    /// </summary>
    private float attackTimer;

    private void Awake()
    {
        EnsureRig();
    }

    private void LateUpdate()
    {
        // Called every frame as well as in Awake so the rig rebinds if the camera or controller
        // changes; the build step inside only runs once.
        EnsureRig();
        Animate(Time.deltaTime);
    }

    public void EnsureRig()
    {
        if (cameraTransform == null)
            cameraTransform = Camera.main != null ? Camera.main.transform : transform.parent;

        if (controller == null)
            controller = GetComponentInParent<TamplierThirdPersonController>();

        if (cameraTransform != null && transform.parent != cameraTransform)
            transform.SetParent(cameraTransform, false);

        if (rigRoot != null)
            return;

        gameObject.name = "Procedural First Person Hands";
        CreateMaterials();

        rigRoot = new GameObject("Hands_Root").transform;
        rigRoot.SetParent(transform, false);
        rigRoot.localPosition = idleLocalPosition;
        rigRoot.localRotation = Quaternion.identity;

        leftArm = CreateBox("Left_Sleeve", rigRoot, sleevesMaterial, new Vector3(0.16f, 0.18f, 0.5f));
        rightArm = CreateBox("Right_Sleeve", rigRoot, sleevesMaterial, new Vector3(0.16f, 0.18f, 0.5f));
        leftHand = CreateBox("Left_Hand", rigRoot, skinMaterial, new Vector3(0.18f, 0.12f, 0.2f));
        rightHand = CreateBox("Right_Hand", rigRoot, skinMaterial, new Vector3(0.18f, 0.12f, 0.2f));

        leftArm.localPosition = new Vector3(-0.33f, -0.03f, 0.06f);
        rightArm.localPosition = new Vector3(0.33f, -0.03f, 0.06f);
        leftHandBase = new Vector3(-0.34f, 0.05f, 0.35f);
        rightHandBase = new Vector3(0.34f, 0.05f, 0.35f);
        leftHand.localPosition = leftHandBase;
        rightHand.localPosition = rightHandBase;

        leftArmBaseRotation = Quaternion.Euler(16f, -12f, -6f);
        rightArmBaseRotation = Quaternion.Euler(16f, 12f, 6f);
        leftHandBaseRotation = Quaternion.Euler(10f, -9f, -5f);
        rightHandBaseRotation = Quaternion.Euler(10f, 9f, 5f);
        leftArm.localRotation = leftArmBaseRotation;
        rightArm.localRotation = rightArmBaseRotation;
        leftHand.localRotation = leftHandBaseRotation;
        rightHand.localRotation = rightHandBaseRotation;

        // Thumbs and fingers are children of the hand cubes, so they follow every hand movement
        // without being animated themselves.
        CreateFinger("Left_Thumb", leftHand, new Vector3(0.08f, -0.01f, 0.06f),
            Quaternion.Euler(0f, 0f, -32f));
        CreateFinger("Left_Fingers", leftHand, new Vector3(-0.02f, 0.005f, 0.09f),
            Quaternion.Euler(12f, 0f, 0f));
        CreateFinger("Right_Thumb", rightHand, new Vector3(-0.08f, -0.01f, 0.06f),
            Quaternion.Euler(0f, 0f, 32f));
        CreateFinger("Right_Fingers", rightHand, new Vector3(0.02f, 0.005f, 0.09f),
            Quaternion.Euler(12f, 0f, 0f));
    }

    public void TriggerAttack()
    {
        // Animate keeps the timer at or below attackDuration, so this restarts the attack at full
        // length; repeated calls during one swing restart it again.
        attackTimer = Mathf.Max(attackTimer, attackDuration);
    }

    private void Animate(float deltaTime)
    {
        if (rigRoot == null)
            return;

        float speed = controller != null ? controller.NormalizedMoveSpeed : 0f;
        bool sprinting = controller != null && controller.IsSprinting;
        bool ledge = controller != null && (controller.IsLedgeHanging || controller.IsLedgeClimbing);
        Vector2 look = controller != null ? controller.LastLookInput : Vector2.zero;
        attackTimer = Mathf.Max(0f, attackTimer - deltaTime);
        float attackNormalized = attackDuration > 0f ? Mathf.Clamp01(attackTimer / attackDuration) : 0f;
        // The curve rises and falls once per attack as normalized runs from 1 to 0. With
        // attackDuration 0.32, 0.16 s after a trigger the timer is 0.16 and normalized is 0.5. The
        // curve then peaks at 1, pushing the root forward by attackPunchAmount and down by 0.035.
        float attackCurve = Mathf.Sin((1f - attackNormalized) * Mathf.PI);

        // Mathf.Lerp clamps speed to 0..1. A walking speed of 0.5 gives 3.4 + 0.5 * 3.0 = 4.9
        // radians per second, and sprinting raises the top end to 9.2.
        float cadence = Mathf.Lerp(3.4f, sprinting ? 9.2f : 6.4f, speed);
        walkPhase += deltaTime * cadence;
        float breathe = Mathf.Sin(Time.time * 1.35f) * breatheAmount;
        float bobAmount = sprinting ? sprintBobAmount : walkBobAmount;
        // Scaled by speed so the bob vanishes when standing still, leaving only breathing.
        float walkBob = Mathf.Sin(walkPhase) * bobAmount * speed;
        // Half the bob phase gives one side-to-side swing per two bob cycles.
        float walkSway = Mathf.Cos(walkPhase * 0.5f) * 0.028f * speed;
        // Negated so the hands drift opposite the look direction; a look.x of 10 with the default
        // sway of 0.0025 shifts them 0.025 left, inside the 0.055 clamp.
        Vector3 lookOffset = new Vector3(
            Mathf.Clamp(-look.x * lookSwayAmount, -0.055f, 0.055f),
            Mathf.Clamp(-look.y * lookSwayAmount, -0.04f, 0.04f),
            0f);
        // Taking the absolute bob lifts the hands on both halves of the sine, so they rise twice
        // per walk cycle.
        Vector3 targetPosition = (ledge ? ledgeLocalPosition : idleLocalPosition)
            + new Vector3(walkSway, breathe + Mathf.Abs(walkBob) * 0.45f, walkBob)
            + lookOffset
            + new Vector3(0f, -attackCurve * 0.035f, attackCurve * attackPunchAmount);
        // Tilt angles are in degrees and clamped so a fast look flick can only tilt the hands a
        // bounded amount.
        Quaternion targetRotation = Quaternion.Euler(
            Mathf.Clamp(-look.y * lookTiltAmount, -8f, 8f) + attackCurve * 4f,
            Mathf.Clamp(look.x * lookTiltAmount, -7f, 7f),
            Mathf.Clamp(-look.x * lookTiltAmount * 1.4f, -10f, 10f));

        // Frame-rate-independent blend factor: with sharpness 14 at 60 fps, 1 - exp(-14/60) ≈ 0.21
        // of the remaining gap closes each frame.
        float positionBlend = 1f - Mathf.Exp(-positionSharpness * deltaTime);
        float rotationBlend = 1f - Mathf.Exp(-rotationSharpness * deltaTime);
        // The root uses SmoothDamp with smooth time 1/positionSharpness (0.0625 s at 16);
        // positionBlend drives only the hands.
        rigRoot.localPosition = Vector3.SmoothDamp(
            rigRoot.localPosition, targetPosition, ref rootVelocity,
            1f / positionSharpness, Mathf.Infinity, deltaTime);
        rigRoot.localRotation = Quaternion.Slerp(rigRoot.localRotation, targetRotation,
            rotationBlend);

        // While hanging or climbing, both hands rise and pull back by this amount on top of their
        // rest offsets.
        Vector3 ledgeOffset = ledge ? new Vector3(0f, 0.15f, -0.04f) : Vector3.zero;
        leftHand.localPosition = Vector3.Lerp(leftHand.localPosition,
            leftHandBase + ledgeOffset + Vector3.up * walkBob * 0.4f + Vector3.forward * attackCurve * 0.08f,
            positionBlend);
        // The right hand bobs opposite the left and punches further forward (0.2 against 0.08), so
        // it leads the attack.
        rightHand.localPosition = Vector3.Lerp(rightHand.localPosition,
            rightHandBase + ledgeOffset + Vector3.up * -walkBob * 0.4f + Vector3.forward * attackCurve * 0.2f,
            positionBlend);

        // On a ledge the hands pitch a fixed -34 degrees and yaw outward instead of following the
        // bob; the attack pitch is added in both cases.
        Quaternion leftHandTarget = leftHandBaseRotation * Quaternion.Euler(
            (ledge ? -34f : walkBob * 12f) - attackCurve * 12f, ledge ? -18f : 0f, -attackCurve * 8f);
        Quaternion rightHandTarget = rightHandBaseRotation * Quaternion.Euler(
            (ledge ? -34f : -walkBob * 12f) - attackCurve * 28f, ledge ? 18f : 0f, attackCurve * 8f);
        leftHand.localRotation = Quaternion.Slerp(leftHand.localRotation, leftHandTarget,
            rotationBlend);
        rightHand.localRotation = Quaternion.Slerp(rightHand.localRotation, rightHandTarget,
            rotationBlend);
        // Arms only pitch around X, following the bob or a fixed -18 degrees on a ledge.
        leftArm.localRotation = Quaternion.Slerp(leftArm.localRotation,
            leftArmBaseRotation * Quaternion.Euler(ledge ? -18f : walkBob * 8f, 0f, 0f),
            rotationBlend);
        rightArm.localRotation = Quaternion.Slerp(rightArm.localRotation,
            rightArmBaseRotation * Quaternion.Euler(ledge ? -18f : -walkBob * 8f, 0f, 0f),
            rotationBlend);
    }

    /// <summary>
    /// Scales a unit cube to the given size and removes its default collider so the arms have no
    /// physics contact; shadows are turned off both ways.
    /// </summary>
    private Transform CreateBox(string objectName, Transform parent, Material material, Vector3 scale)
    {
        GameObject box = GameObject.CreatePrimitive(PrimitiveType.Cube);
        box.name = objectName;
        box.transform.SetParent(parent, false);
        box.transform.localScale = scale;

        Collider collider = box.GetComponent<Collider>();
        if (collider != null)
            Destroy(collider);

        Renderer renderer = box.GetComponent<Renderer>();
        if (renderer != null)
        {
            renderer.sharedMaterial = material;
            renderer.shadowCastingMode = UnityEngine.Rendering.ShadowCastingMode.Off;
            renderer.receiveShadows = false;
        }

        return box.transform;
    }

    private void CreateFinger(string objectName, Transform parent,
        Vector3 localPosition, Quaternion localRotation)
    {
        Transform finger = CreateBox(objectName, parent, skinMaterial, new Vector3(0.045f, 0.05f, 0.13f));
        finger.localPosition = localPosition;
        finger.localRotation = localRotation;
    }

    /// <summary>
    /// Each material is only created if missing, and the colors are read only here, so editing
    /// sleevesColor or skinColor later does not change built materials.
    /// </summary>
    private void CreateMaterials()
    {
        if (sleevesMaterial == null)
            sleevesMaterial = CreateRuntimeMaterial("Procedural_Hands_Sleeves", sleevesColor);

        if (skinMaterial == null)
            skinMaterial = CreateRuntimeMaterial("Procedural_Hands_Skin", skinColor);
    }

    private static Material CreateRuntimeMaterial(string materialName, Color color)
    {
        // Prefers the URP Lit shader and falls back to the built-in Standard shader.
        Shader shader = Shader.Find("Universal Render Pipeline/Lit");
        if (shader == null)
            shader = Shader.Find("Standard");

        Material material = new Material(shader);
        material.name = materialName;
        // Both color names are set because URP Lit uses _BaseColor and Standard uses _Color;
        // HasProperty skips whichever the shader lacks.
        SetMaterialColor(material, "_BaseColor", color);
        SetMaterialColor(material, "_Color", color);
        SetMaterialFloat(material, "_Smoothness", 0.25f);
        return material;
    }

    private static void SetMaterialColor(Material material, string propertyName, Color value)
    {
        if (material.HasProperty(propertyName))
            material.SetColor(propertyName, value);
    }

    private static void SetMaterialFloat(Material material, string propertyName, float value)
    {
        if (material.HasProperty(propertyName))
            material.SetFloat(propertyName, value);
    }
}
