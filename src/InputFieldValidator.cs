/*
 * Limits an InputField to letters, digits, underscore, hyphen, dot and space. The allowed set is
 * built once by scanning all char values except char.MaxValue. Any other typed character is
 * replaced with char.MinValue, which InputField does not insert.
 */
using UnityEngine.UI;

using System;
using System.Collections.Generic;

public class InputFieldValidator
{
    private static readonly List<char> _char;

    static InputFieldValidator()
    {
        List<char> tmp = new List<char>();
        for (char i = char.MinValue; i < char.MaxValue; i++)
        {
            if (char.IsLetterOrDigit(i))
            {
                tmp.Add(i);
            }
        }
        tmp.AddRange("_-. ");

        _char = tmp;
    }

    public static void StartValidate(InputField _if)
    {
        _if.onValidateInput += Validate;
    }

    private static char Validate(string newValue, int charIndex, char newChar)
    {
        if (_char.Contains(newChar))
        {
            return newChar;
        }
        return char.MinValue;
    }
}
