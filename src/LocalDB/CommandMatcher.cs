/*
 * Splits a command line into a command word and its arguments, using a character-by-character
 * state machine that runs once in the constructor. The word must start with a letter, and
 * arguments are separated by spaces, though an argument wrapped in backticks may contain spaces.
 * For example, "search `a b` 3" gives the command "search" and the arguments "a b" and "3".
 * Results are read through the getters, and error holds a message when the format is rejected and
 * is empty otherwise.
 */
using System;
using System.Collections.Generic;

namespace db_client_new.LocalDB
{
    public class CommandMatcher
    {
        private string data;
        private string command;
        private List<string> arguments;
        private string error;

        private CommandMatcher(string str)
        {
            data = str;
            match();
        }

        public static CommandMatcher newInstance(string str)
        {
            return new CommandMatcher(str);
        }

        public string getCommand()
        {
            return command;
        }

        public List<string> getArguments()
        {
            return arguments;
        }

        public string getError()
        {
            return error;
        }

        /// <summary>
        /// All results are reset first, so an empty or all-space input gives an empty command, no
        /// arguments and no error.
        /// </summary>
        private void match()
        {
            command = "";
            arguments = new List<string>();
            error = "";
            string str = data.Trim();
            int state = 0;
            string currStr="";
            for (int i = 0; i < str.Length; i++)
            {
                char currChar = str[i];
                switch (state)
                {
                    //0 команда
                    case 0:
                        // Spaces before the word are skipped, and any other non-letter first
                        // character moves to state 5.
                        if (Char.IsLetter(currChar))
                        {
                            currStr += currChar;
                            state = 1;
                        } else if(currChar==' ')
                        { }
                        else state = 5;
                        break;
                    // State 1 builds the command word: a space ends it, and a backtick inside it
                    // is rejected.
                    case 1:
                        if (currChar == ' ')
                        {
                            state = 2;
                            command = currStr;
                            currStr = "";
                        } else if(currChar == '`') state = 5;
                        else currStr += currChar;
                        break;
                    //2 переход к аргументам или проверка ' ' 
                    //(иначе говоря выбор между аргументами без быриюзычных символов)
                    case 2:
                        if (currChar == '`')
                        {
                            state = 4;
                        }
                        else if (currChar != ' ')
                        {
                            currStr += currChar;
                            state = 3;
                        }
                        break;
                    //3 argument
                    case 3:
                        if (currChar == ' ')
                        {
                            arguments.Add(currStr);
                            state = 2;
                            currStr = "";
                        } else if(currChar == '`')
                        {
                            // A backtick inside a plain argument is rejected, as in "get a`b".
                            state = 5;
                        }
                        else
                        {
                            currStr += currChar;
                        }
                        break;
                    //4 argument but with space
                    case 4:
                        if (currChar == '`')
                        {
                            // The closing backtick ends the argument even when it is empty, so
                            // "``" adds an empty string.
                            arguments.Add(currStr);
                            state = 2;
                            currStr = "";
                        } else
                        {
                            currStr += currChar;
                        }
                        break;
                    // State 5 sets the error and stops parsing when the next character is read;
                    // results gathered so far are kept.
                    case 5:
                        error = "Неверный формат команды";
                        return;
                }
                // On the last character, whatever is left in currStr is saved: a lone word such as
                // "get" becomes the command, and a trailing plain argument is added, so "delete 7"
                // yields the argument "7".
                if (i == str.Length - 1)
                {
                    if (state == 1)
                    {
                        if (currStr != "") command = currStr;
                    }
                    else if (state == 2)
                    {
                        if (command != "" && currStr!="") command = currStr;
                    }
                    else if(state == 3)
                    {
                        if (currStr != "") arguments.Add(currStr);
                    }
                    else if(state == 4)
                    {
                        state = 5;
                    }
                }
            }
        }
    }
}
