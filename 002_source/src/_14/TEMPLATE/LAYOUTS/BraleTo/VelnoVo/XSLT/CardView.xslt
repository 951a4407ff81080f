<?xml version="1.0" encoding="utf-8"?>
<!--
  The default card view of the People Directory (Constants.DefaultXsltFilePath).
  Input: the <documentelement><result>...</result></documentelement> that SearchProcessor.Search(TextWriter) writes;
  each field of a result is an element named after the field in lower case, with @displayname and @visible.
  Parameters: those XsltTransformation.CreateXsltArgumentList passes from the view.
-->
<xsl:stylesheet version="1.0" xmlns:xsl="http://www.w3.org/1999/XSL/Transform">
  <xsl:output method="html" indent="no" omit-xml-declaration="yes" />

  <xsl:param name="ShowMySiteImage" select="true()" />
  <xsl:param name="ShowOnlinePresence" select="false()" />
  <xsl:param name="ImageDimension" select="50" />
  <xsl:param name="ShowMySiteLink" select="true()" />

  <xsl:template match="/">
    <div class="pd-cardview">
      <xsl:apply-templates select="documentelement/result" />
    </div>
  </xsl:template>

  <xsl:template match="result">
    <xsl:variable name="name" select="preferredname" />
    <xsl:variable name="link" select="(url | publicurl)[1]" />
    <table class="pd-card" cellpadding="4" cellspacing="0" border="0" style="display:inline-table; width:300px; vertical-align:top;">
      <tr>
        <xsl:if test="$ShowMySiteImage">
          <td class="pd-card-picture" valign="top">
            <img alt="{$name}" width="{$ImageDimension}" height="{$ImageDimension}" style="border:0;">
              <xsl:attribute name="src">
                <xsl:choose>
                  <xsl:when test="string(pictureurl) != ''">
                    <xsl:value-of select="pictureurl" />
                  </xsl:when>
                  <xsl:otherwise>/_layouts/images/person.gif</xsl:otherwise>
                </xsl:choose>
              </xsl:attribute>
            </img>
          </td>
        </xsl:if>
        <td class="pd-card-details" valign="top">
          <div class="pd-card-name">
            <xsl:if test="$ShowOnlinePresence and string(workemail) != ''">
              <img src="/_layouts/images/imnhdr.gif" alt="Online Presence" ShowOfflinePawn="1" style="width:12px; height:12px; border:0; vertical-align:middle; margin-right:5px;" sip="{workemail}" onload="IMNRC(this.getAttribute('sip'));" id="CSRP_IN_{position()},type=smtp" />
            </xsl:if>
            <xsl:choose>
              <xsl:when test="$ShowMySiteLink and string($link) != ''">
                <a href="{$link}">
                  <xsl:value-of select="$name" />
                </a>
              </xsl:when>
              <xsl:otherwise>
                <xsl:value-of select="$name" />
              </xsl:otherwise>
            </xsl:choose>
          </div>
          <xsl:for-each select="*[@visible = 'true' and name() != 'preferredname']">
            <div class="pd-card-field">
              <span class="pd-card-label">
                <xsl:value-of select="@displayname" />
                <xsl:text>: </xsl:text>
              </span>
              <xsl:choose>
                <xsl:when test="name() = 'workemail' and string(.) != ''">
                  <a href="mailto:{.}">
                    <xsl:value-of select="." />
                  </a>
                </xsl:when>
                <xsl:otherwise>
                  <xsl:value-of select="." />
                </xsl:otherwise>
              </xsl:choose>
            </div>
          </xsl:for-each>
        </td>
      </tr>
    </table>
  </xsl:template>
</xsl:stylesheet>
