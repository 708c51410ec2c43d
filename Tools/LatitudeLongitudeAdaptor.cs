using System;
using System.Text.RegularExpressions;
using System.Linq;
using System.Globalization;

namespace Tools
{
  public static class LatitudeLongitudeAdaptor
  {
    public static double ConvLatLongHe2Dec(string value)
    {
      Regex separateurDecimal = new Regex("^[,.]");
      // A space also counts as a degree or minute separator, so "45 30 36" splits like "45°30'36".
      Regex separateurDegres = new Regex("^[°dD ]");
      Regex separateurMinutes = new Regex("^['mM ]");
      Regex hemisphere = new Regex("N{1}|S{1}|E{1}|W{1}");
      double degres = 0;
      double minutes = 0;
      double secondes = 0;
      // 300 lies outside any valid coordinate and means "not read yet". Text holding both a
      // hemisphere letter and a + or - sign skips all parsing and comes back as 300 without
      // logging.
      double resultat = 300;
      //on retire les espaces du début si il y en a
      //on retire les espaces de fin si il y en a
      value = value.TrimStart(' ');
      value = value.TrimEnd(' ');
      // on vérifie si on a bien un format pour lequel la conversion est nécessaire
      if (!hemisphere.IsMatch(value) || (!value.Contains('+') && !value.Contains('-')))
      {
        //on boucle sur la chaine de caractère pour déterminer le séparateur utilisé
        // on arrête la boucle quand on l'a trouvé
        foreach (Char i in value)
        {
          // A comma or dot met before any degree separator means the whole text is a plain
          // decimal.
          if (separateurDecimal.IsMatch(i.ToString()))//si on trouve une virgule on ne convertit pas 
          {
            resultat = ConvertStringDouble(value);
          }
          else if (separateurDegres.IsMatch(i.ToString()))// sinon si on trouve un degré
          {
            string secondePartie = value.Remove(0, value.IndexOf(i) + 1).TrimStart(' ');
            degres = ConvertStringDouble(value.Remove(value.IndexOf(i), value.Length - value.IndexOf(i)));
            //on a trouvé une partie avec des degrés alors on cherche une partie avec des minutes
            foreach (Char j in secondePartie)
            {
              if (separateurMinutes.IsMatch(j.ToString()))// si on trouve bien des minutes on traite direct les secondes
              {
                string tiersPartie = secondePartie.Remove(0, secondePartie.IndexOf(j) + 1);
                minutes = Convert.ToDouble(secondePartie.Remove(secondePartie.IndexOf(j), secondePartie.Length - secondePartie.IndexOf(j)));
                // No seconds after the minute mark, or only a hemisphere letter, reads as 0 seconds.
                secondes = tiersPartie.Trim(' ', '"', 'N', 'S', 'E', 'W') == "" ? 0 : ConvertStringDouble(tiersPartie);

                //on applique la formule de conversion en fonction des signes trouvés
                if (degres > 0 || (degres == 0 && !value.StartsWith("-")))
                {
                  if (secondes < 0)
                  {
                    // Seconds come back negative when they carry S or W. For example, 45°30'36"S
                    // gives -45 + (-30 + -36/60)/60 = -45.51.
                    resultat = degres * (-1) + ((minutes * -1) + (secondes / 60)) / 60;
                  }
                  else
                  {
                    resultat = degres + ((minutes) + (secondes / 60)) / 60;
                  }
                }
                else
                {
                  resultat = degres + ((minutes) + (secondes / 60)) / 60 * -1;
                }
                break;
              }
              else if (separateurDecimal.IsMatch(j.ToString()))//sinon si on trouve une virgule on présentera que les degrés et les minutes
              {
                minutes = ConvertStringDouble(secondePartie);
                if (degres < 0)
                {
                  resultat = degres + (minutes / 60) * -1;
                }
                else if (minutes < 0)
                {
                  resultat = degres * (-1) + (minutes / 60);
                }
                else
                {
                  resultat = degres + (minutes / 60);
                }
                break;
              }
            }
          }
          // The scan stops at the first separator that produced a value.
          if (resultat != 300)//si on a fini on termine la boucle
          {
            break;
          }
        }
        // Makes the result negative whenever S or W appears and no earlier step already did.
        if (resultat > 0 && (value.Contains("S") || value.Contains("W")))
        {
          resultat *= -1;
        }
        if (resultat == 300)
        {
          resultat = ConvertStringDouble(value);
        }
      }
      return resultat;
    }

    private static double ConvertStringDouble(string Value)
    {
      try
      {
        CultureInfo mycci = null;
        // A dot selects en-US parsing and anything else fr-FR, so "48.85" and "48,85" both give
        // 48.85.
        if (Value.Contains("."))
        {
          mycci = CultureInfo.CreateSpecificCulture("en-US");
        }
        else
        {
          mycci = CultureInfo.CreateSpecificCulture("fr-FR");
        }

        if (Value.Contains("°"))
        {
          Value = Value.Replace("°", "");
        }

        if (Value.Contains("'"))
        {
          Value = Value.Replace("'", "");
        }

        if (Value.Contains('"'))
        {
          // The double quote becomes a space, which parsing tolerates. Hemisphere letters are
          // stripped below, and S or W negates the value.
          Value = Value.Replace('"', ' ');
        }

        if (Value.Contains("N"))
        {
          return Convert.ToDouble(Value.Replace("N", "").Trim(), mycci);
        }
        else if (Value.Contains("S"))
        {
          return Convert.ToDouble(Value.Replace("S", "").Trim(), mycci) * -1;
        }
        else if (Value.Contains("E"))
        {
          return Convert.ToDouble(Value.Replace("E", "").Trim(), mycci);
        }
        else if (Value.Contains("W"))
        {
          return Convert.ToDouble(Value.Replace("W", "").Trim(), mycci) * -1;
        }
        else
        {
          return Convert.ToDouble(Value, mycci);
        }
      }
      catch (Exception e)
      {
        Logger.Log(e, 0);
        // Returns the caller's 300 marker, so a part that fails to parse reads as not found.
        return 300;
      }
    }
  }
}
